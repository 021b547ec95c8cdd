using Xunit;

namespace PageLiftLib7.Tests
{
    /// <summary>
    /// Module1's separable blur run end to end on images made through pn and qn: this proves the
    /// module loads, that @new hands out addresses that fit its int fields, and both blur passes.
    /// </summary>
    public unsafe class BlurTests
    {
        private const int Width = 40;
        private const int Height = 30;

        // A flat field of 100 on the left half and 200 on the right.
        private static Image* MakeStep(int spp)
        {
            Image* image = spp == 1
                ? (Image*) Module1.pn((GRAYImage*) Module1.@new(404U), Width, Height, 72f, 72f, null)
                : (Image*) Module1.qn((RGBImage*) Module1.@new(404U), Width, Height, 72f, 72f, null);
            byte* data = (byte*) *(int*) ((nint) image + 4);
            for (int row = 0; row < Height; ++row)
                for (int col = 0; col < Width; ++col)
                    for (int channel = 0; channel < spp; ++channel)
                        data[(row * Width + col) * spp + channel] = (byte) (col < Width / 2 ? 100 : 200);
            return image;
        }

        private static void AssertBlurred(Image* image, int spp)
        {
            byte* data = (byte*) *(int*) ((nint) image + 4);
            for (int row = 0; row < Height; ++row)
            {
                for (int channel = 0; channel < spp; ++channel)
                {
                    // Far from the step the field stays flat, top and bottom rows included.
                    Assert.Equal(100, data[(row * Width + 2) * spp + channel]);
                    Assert.Equal(200, data[(row * Width + Width - 3) * spp + channel]);
                    // Next to the step the edge is smoothed, and rises from left to right.
                    int left = data[(row * Width + Width / 2 - 1) * spp + channel];
                    int right = data[(row * Width + Width / 2) * spp + channel];
                    Assert.InRange(left, 101, 199);
                    Assert.InRange(right, 101, 199);
                    Assert.True(left < right);
                }
            }
        }

        [Theory]
        [InlineData(1)]
        [InlineData(3)]
        public void BlurKeepsAFlatFieldFlatAndSmoothsAStepEdge(int spp)
        {
            Image* source = MakeStep(spp);
            Assert.True((long) source < int.MaxValue && *(int*) ((nint) source + 4) > 0);

            Image* copy = spp == 1
                ? Module1.GaussianBlurGrayCopy((GRAYImage*) source, 5, 1f)
                : Module1.GaussianBlurRgbCopy((RGBImage*) source, 5, 1f);
            AssertBlurred(copy, spp);

            int done = spp == 1
                ? Module1.GaussianBlurGrayInPlace((GRAYImage*) source, 5, 1f)
                : Module1.GaussianBlurRgbInPlace((RGBImage*) source, 5, 1f);
            Assert.Equal(1, done);
            AssertBlurred(source, spp);

            // The in-place blur gives what the copying one gives.
            byte* a = (byte*) *(int*) ((nint) source + 4);
            byte* b = (byte*) *(int*) ((nint) copy + 4);
            for (int index = 0; index < Width * Height * spp; ++index)
                Assert.Equal(b[index], a[index]);

            Module1.FreeImage(copy);
            Module1.FreeImage(source);
        }
    }
}
