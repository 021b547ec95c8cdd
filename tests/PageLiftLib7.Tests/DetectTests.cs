/*
 * Checks page corner detection: DocProcessEngine must return the known corners of a photo from
 * SyntheticPhoto, and null for an even grey image and for seeded noise. One test calls
 * Module1.maxDeviationToLine directly on hand-built points. PageCorners and Photo are internal so
 * EnhanceTests can reuse the same photo.
 */
using System;
using Xunit;

namespace PageLiftLib7.Tests
{
    public unsafe class DetectTests
    {
        // Upper-left, upper-right, lower-right, lower-left: x, y.
        internal static readonly double[] PageCorners = { 120, 70, 530, 95, 500, 420, 90, 400 };

        internal static DocEnhanceImage Photo()
        {
            return SyntheticPhoto.Make(640, 480, PageCorners, new byte[] { 190, 190, 185 }, new byte[] { 80, 75, 70 }, 1);
        }

        [Fact]
        public void FindsThePageCornersInAPhoto()
        {
            using (DocProcessEngine engine = new DocProcessEngine(Photo()))
            {
                Quadrilateral quad = engine.DetectQuadrilaterals();

                Assert.NotNull(quad);
                // 2% of the page's size.
                double tolerance = 0.02 * (PageCorners[2] - PageCorners[0]);
                // The corners are listed in PageCorners' order, so point index pairs with entries
                // index*2 and index*2+1. The tolerance here is 0.02 × (530 − 120) = 8.2 pixels on
                // each axis.
                QuadPoint[] found = { quad.UpperLeftCorner, quad.UpperRightCorner, quad.LowerRightCorner, quad.LowerLeftCorner };
                for (int index = 0; index < 4; ++index)
                {
                    Assert.InRange(found[index].x, PageCorners[index * 2] - tolerance, PageCorners[index * 2] + tolerance);
                    Assert.InRange(found[index].y, PageCorners[index * 2 + 1] - tolerance, PageCorners[index * 2 + 1] + tolerance);
                }
            }
        }

        [Fact]
        public void ChordDeviationIsMeasuredFromTheChordAwayFromTheOrigin()
        {
            // MPoints (x, y, angle) along row 10: the middle one lies 3 off the chord.
            int[] points = { 0, 10, 0, 5, 13, 0, 10, 10, 0 };
            fixed (int* pts = points)
            {
                // The chord from (0, 10) to (10, 10) lies on y = 10, so (5, 13) is 3 from it,
                // whereas a line through the origin would put it 13 away. The last argument
                // compares to three decimal places.
                Assert.Equal(3f, Module1.maxDeviationToLine((MPoint*) pts, 0, 2), 3);
            }
        }

        [Fact]
        public void GivesNullWhenThereIsNoPage()
        {
            byte[] plain = new byte[640 * 480 * 4];
            for (int index = 0; index < plain.Length; ++index)
                plain[index] = 128;
            byte[] noise = new byte[640 * 480 * 4];
            // Seed 9 makes the noise identical on every run.
            new Random(9).NextBytes(noise);

            foreach (byte[] pixels in new[] { plain, noise })
            {
                DocEnhanceImage image = new DocEnhanceImage();
                image.Width = 640;
                image.Height = 480;
                image.SetPixelArray(pixels);
                using (DocProcessEngine engine = new DocProcessEngine(image))
                {
                    Assert.Null(engine.DetectQuadrilaterals());
                }
            }
        }
    }
}
