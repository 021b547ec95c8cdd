/*
 * Draws the photo by inverse mapping: the projective map from the unit square to the corners is
 * inverted, and each pixel is sent back to page coordinates (u, v), where its position picks
 * background, ink or shaded paper. Because IsMark and IsText test page coordinates, the text and
 * mark follow the perspective. One Random draw per channel per pixel, in a fixed order, makes each
 * seed reproduce its pixels.
 */
using System;

namespace PageLiftLib7.Tests
{
    /// <summary>
    /// Makes a photo of a page: a light page, shaded across, with dark lines of text and a dark
    /// mark near its upper-left corner, its corners at the points given (x, y; upper-left,
    /// upper-right, lower-right, lower-left) in perspective, on a darker, noisy background.
    /// </summary>
    public static class SyntheticPhoto
    {
        public static DocEnhanceImage Make(int width, int height, double[] corners, byte[] paper, byte[] background, int seed)
        {
            double[] toPage = Invert(SquareToQuad(corners));
            Random random = new Random(seed);
            // Only the first three bytes of each pixel are written, so the fourth stays 0.
            byte[] pixels = new byte[width * height * 4];
            for (int row = 0; row < height; ++row)
            {
                for (int col = 0; col < width; ++col)
                {
                    // Dividing by w is the perspective step of the inverse map.
                    double w = toPage[6] * col + toPage[7] * row + toPage[8];
                    double u = (toPage[0] * col + toPage[1] * row + toPage[2]) / w;
                    double v = (toPage[3] * col + toPage[4] * row + toPage[5]) / w;
                    int index = (row * width + col) * 4;
                    for (int channel = 0; channel < 3; ++channel)
                    {
                        double value;
                        // Paper is scaled by 0.8 + 0.2u, so a channel of 190 runs from 152 at the
                        // left edge to 190 at the right. The clamp below keeps noisy values in
                        // 0..255 before the cast.
                        if (u < 0 || u > 1 || v < 0 || v > 1)
                            value = background[channel] + random.Next(-25, 26);
                        else if (IsMark(u, v) || IsText(u, v))
                            value = 30 + random.Next(-8, 9);
                        else
                            value = paper[channel] * (0.8 + 0.2 * u) + random.Next(-6, 7);
                        pixels[index + channel] = (byte) Math.Max(0, Math.Min(255, value));
                    }
                }
            }
            DocEnhanceImage image = new DocEnhanceImage();
            image.Width = width;
            image.Height = height;
            image.SetPixelArray(pixels);
            return image;
        }

        public static bool IsMark(double u, double v)
        {
            return u >= 0.04 && u <= 0.14 && v >= 0.04 && v <= 0.11;
        }

        private static bool IsText(double u, double v)
        {
            // Lines recur every 0.07 from v = 0.2, and the first quarter of each period is ink: v
            // = 0.21 gives 0.14, which is ink, while v = 0.24 gives 0.57, which is paper.
            double line = (v - 0.2) / 0.07;
            return u >= 0.12 && u <= 0.88 && v >= 0.2 && v <= 0.85 && line - Math.Floor(line) < 0.25;
        }

        // The projective map of the unit square onto the four corners, as a 3x3 matrix by rows.
        private static double[] SquareToQuad(double[] p)
        {
            // sx and sy are zero for a parallelogram, which makes g and h zero and the map affine.
            double sx = p[0] - p[2] + p[4] - p[6];
            double sy = p[1] - p[3] + p[5] - p[7];
            double dx1 = p[2] - p[4], dx2 = p[6] - p[4], dy1 = p[3] - p[5], dy2 = p[7] - p[5];
            double den = dx1 * dy2 - dx2 * dy1;
            double g = (sx * dy2 - dx2 * sy) / den;
            double h = (dx1 * sy - sx * dy1) / den;
            return new double[]
            {
                p[2] - p[0] + g * p[2], p[6] - p[0] + h * p[6], p[0],
                p[3] - p[1] + g * p[3], p[7] - p[1] + h * p[7], p[1],
                g, h, 1,
            };
        }

        private static double[] Invert(double[] m)
        {
            // a, b and c are the first row's cofactors, so det expands along that row and the
            // result is the adjugate divided by det.
            double a = m[4] * m[8] - m[5] * m[7], b = m[5] * m[6] - m[3] * m[8], c = m[3] * m[7] - m[4] * m[6];
            double det = m[0] * a + m[1] * b + m[2] * c;
            return new double[]
            {
                a / det, (m[2] * m[7] - m[1] * m[8]) / det, (m[1] * m[5] - m[2] * m[4]) / det,
                b / det, (m[0] * m[8] - m[2] * m[6]) / det, (m[2] * m[3] - m[0] * m[5]) / det,
                c / det, (m[1] * m[6] - m[0] * m[7]) / det, (m[0] * m[4] - m[1] * m[3]) / det,
            };
        }
    }
}
