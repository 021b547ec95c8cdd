/*
 * Runs DocProcessEngine.Enhance on the DetectTests photo with its true corners and checks the
 * output's size, buffer length and grey levels. It then checks that crossed or collapsed corners
 * still give an image of at least one pixel whose buffer matches its size. Corners builds the
 * Quadrilateral, and Mean reads the four-byte pixels back.
 */
using Xunit;

namespace PageLiftLib7.Tests
{
    public class EnhanceTests
    {
        private static Quadrilateral Corners(int[] xy)
        {
            Quadrilateral quad = new Quadrilateral();
            quad.UpperLeftCorner = new QuadPoint { x = xy[0], y = xy[1] };
            quad.UpperRightCorner = new QuadPoint { x = xy[2], y = xy[3] };
            quad.LowerRightCorner = new QuadPoint { x = xy[4], y = xy[5] };
            quad.LowerLeftCorner = new QuadPoint { x = xy[6], y = xy[7] };
            return quad;
        }

        // The mean grey level of the output over a part of the page, u and v from 0 to 1.
        private static double Mean(DocEnhanceImage image, double u0, double u1, double v0, double v1)
        {
            byte[] pixels = image.GetPixelArray();
            double sum = 0;
            int count = 0;
            // Bounds are truncated and exclusive: v from 0.88 to 0.96 on 330 rows reads rows 290
            // to 315. An empty range leaves count at 0 and the result NaN, and the fourth byte of
            // each pixel is skipped.
            for (int row = (int) (v0 * image.Height); row < (int) (v1 * image.Height); ++row)
            {
                for (int col = (int) (u0 * image.Width); col < (int) (u1 * image.Width); ++col)
                {
                    int index = (row * image.Width + col) * 4;
                    sum += (pixels[index] + pixels[index + 1] + pixels[index + 2]) / 3.0;
                    ++count;
                }
            }
            return sum / count;
        }

        [Fact]
        public void StraightensAndWhitensThePage()
        {
            int[] corners = { 120, 70, 530, 95, 500, 420, 90, 400 };
            using (DocProcessEngine engine = new DocProcessEngine(DetectTests.Photo()))
            {
                // These are the corners the photo was drawn with, so detection plays no part. The
                // sampled windows lie inside the mark (u 0.04–0.14, v 0.04–0.11) and below the
                // last text line (v 0.85).
                DocEnhanceImage page = engine.Enhance(Corners(corners));

                // The longer of each pair of opposite sides: top 411, left 331.
                Assert.InRange(page.Width, 400, 420);
                Assert.InRange(page.Height, 320, 340);
                Assert.Equal(page.Width * page.Height * 4, page.GetPixelArray().Length);
                // The paper below the text, grey and shaded from 152 to 190 in the photo.
                Assert.True(Mean(page, 0.03, 0.97, 0.88, 0.96) > 230);
                // The mark the photo has near the page's upper-left corner.
                Assert.True(Mean(page, 0.07, 0.11, 0.06, 0.09) < 100);
            }
        }

        [Fact]
        public void CornersThatMakeNoShapeStillGiveAnImage()
        {
            // The first swaps the upper-left and lower-right points, so the sides cross; the
            // second puts all four on one point.
            int[][] shapes =
            {
                new[] { 500, 420, 530, 95, 120, 70, 90, 400 },
                new[] { 300, 200, 300, 200, 300, 200, 300, 200 },
            };
            using (DocProcessEngine engine = new DocProcessEngine(DetectTests.Photo()))
            {
                foreach (int[] corners in shapes)
                {
                    DocEnhanceImage page = engine.Enhance(Corners(corners));
                    Assert.True(page.Width >= 1 && page.Height >= 1);
                    Assert.Equal(page.Width * page.Height * 4, page.GetPixelArray().Length);
                }
            }
        }
    }
}
