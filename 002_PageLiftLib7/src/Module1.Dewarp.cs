using PageLiftLib7;
using System;

internal partial class Module1
{
  /// <summary>
  /// The page inside quad straightened into an upright rectangle: its width the longer of the top
  /// and bottom sides, its height the longer of the left and right ones, at least 1 x 1. Each
  /// pixel is sampled from the photo through the projective map of the rectangle onto the four
  /// corners, upper-left onto upper-left and so on round.
  /// </summary>
  internal static unsafe RGBImage* DewarpPage(RGBImage* photo, QUADRILATERAL* quad)
  {
    // Corners as x (column) then y (row): upper-left, upper-right, lower-right, lower-left.
    double* p = stackalloc double[8];
    for (int index = 0; index < 4; ++index)
    {
      p[index * 2] = *(float*) ((nint) quad + index * 24 + 4);
      p[index * 2 + 1] = *(float*) ((nint) quad + index * 24);
    }
    double top = Math.Sqrt((p[2] - p[0]) * (p[2] - p[0]) + (p[3] - p[1]) * (p[3] - p[1]));
    double bottom = Math.Sqrt((p[4] - p[6]) * (p[4] - p[6]) + (p[5] - p[7]) * (p[5] - p[7]));
    double left = Math.Sqrt((p[6] - p[0]) * (p[6] - p[0]) + (p[7] - p[1]) * (p[7] - p[1]));
    double right = Math.Sqrt((p[4] - p[2]) * (p[4] - p[2]) + (p[5] - p[3]) * (p[5] - p[3]));
    int width = Math.Max(1, (int) (Math.Max(top, bottom) + 0.5));
    int height = Math.Max(1, (int) (Math.Max(left, right) + 0.5));
    RGBImage* page = Module1.qn((RGBImage*) Module1.@new(404U), width, height, *(float*) ((nint) photo + 396), *(float*) ((nint) photo + 400), null);

    // The unit square onto the corners: x = (a u + b v + c) / (g u + h v + 1), y likewise with
    // d, e, f. Parallel opposite sides give g = h = 0.
    double sx = p[0] - p[2] + p[4] - p[6];
    double sy = p[1] - p[3] + p[5] - p[7];
    double dx1 = p[2] - p[4];
    double dx2 = p[6] - p[4];
    double dy1 = p[3] - p[5];
    double dy2 = p[7] - p[5];
    double den = dx1 * dy2 - dx2 * dy1;
    double g = 0.0;
    double h = 0.0;
    if (den != 0.0)
    {
      g = (sx * dy2 - dx2 * sy) / den;
      h = (dx1 * sy - sx * dy1) / den;
    }
    double a = p[2] - p[0] + g * p[2];
    double b = p[6] - p[0] + h * p[6];
    double d = p[3] - p[1] + g * p[3];
    double e = p[7] - p[1] + h * p[7];
    int photoWidth = *(int*) ((nint) photo + 384);
    int photoHeight = *(int*) ((nint) photo + 388);
    byte* dest = (byte*) *(int*) ((nint) page + 4);
    for (int row = 0; row < height; ++row)
    {
      double v = height > 1 ? (double) row / (height - 1) : 0.0;
      for (int col = 0; col < width; ++col)
      {
        double u = width > 1 ? (double) col / (width - 1) : 0.0;
        double w = g * u + h * v + 1.0;
        double x = (a * u + b * v + p[0]) / w;
        double y = (d * u + e * v + p[1]) / w;
        // Corners that make no convex shape can send a point anywhere, or nowhere: it is held to
        // the photo.
        x = x >= 0.0 ? Math.Min(x, photoWidth - 1) : 0.0;
        y = y >= 0.0 ? Math.Min(y, photoHeight - 1) : 0.0;
        Module1.BilinearSample((Image*) photo, y, x, 3, dest);
        dest += 3;
      }
    }
    return page;
  }
}
