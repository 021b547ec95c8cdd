using PageLiftLib7;
using System;

internal partial class Module1
{
  // cos(40 degrees) and cos(3 degrees), set by the InitCos methods.
  internal static float cg, ct, dk, du, ee, en, fb, fo, gb, gl, gw, hq, ih, iu, jd, jv, kf, ko, kz;
  internal static double cc, co, dg, dq, ea, ej, ew, fi, fx, gg, gs, hk, ib, io, iz, jo, kb, kk, kv;
  // The angle of a vanishing point at infinity: acos of w = 0, pi/2.
  internal static float kq = (float) (Math.PI / 2.0);

  /// <summary>
  /// The module's static initialisers, which the C++ runtime ran when the module loaded.
  /// </summary>
  static Module1()
  {
    Module1.InitCos40_1();
    Module1.InitCos3_1();
    Module1.InitCos40_2();
    Module1.InitCos3_2();
    Module1.InitCos40_3();
    Module1.InitCos3_3();
    Module1.InitCos40_4();
    Module1.InitCos3_4();
    Module1.InitCos40_5();
    Module1.InitCos3_5();
    Module1.InitCos40_6();
    Module1.InitCos3_6();
    Module1.InitCos40_7();
    Module1.InitCos3_7();
    Module1.InitCos40_8();
    Module1.InitCos3_8();
    Module1.InitCos40_9();
    Module1.InitCos3_9();
    Module1.InitCos40_10();
    Module1.InitCos3_10();
    Module1.InitCos40_11();
    Module1.InitCos3_11();
    Module1.InitCos40_12();
    Module1.InitCos3_12();
    Module1.InitCos40_13();
    Module1.InitCos3_13();
    Module1.InitCos40_14();
    Module1.InitCos3_14();
    Module1.InitCos40_15();
    Module1.InitCos3_15();
    Module1.InitCos40_16();
    Module1.InitCos3_16();
    Module1.InitCos40_17();
    Module1.InitCos3_17();
    Module1.InitCos40_18();
    Module1.InitCos3_18();
    Module1.InitCos40_19();
    Module1.InitCos3_19();
  }

  /// <summary>
  /// Builds a grey image, 1 byte a pixel, in the 404-byte block given.
  /// </summary>
  internal static unsafe GRAYImage* pn(GRAYImage* image, int width, int height, float xres, float yres, sbyte* name)
  {
    return (GRAYImage*) Module1.InitImage((Image*) image, width, height, 1, xres, yres, name);
  }

  /// <summary>
  /// Builds a colour image, 3 bytes a pixel, in the 404-byte block given.
  /// </summary>
  internal static unsafe RGBImage* qn(RGBImage* image, int width, int height, float xres, float yres, sbyte* name)
  {
    return (RGBImage*) Module1.InitImage((Image*) image, width, height, 3, xres, yres, name);
  }

  /// <summary>
  /// Sets size, bytes a pixel and resolution, copies the name when one is passed (up to 375
  /// characters and its terminator) and takes the pixel data from @new.
  /// </summary>
  internal static unsafe Image* InitImage(Image* image, int width, int height, int spp, float xres, float yres, sbyte* name)
  {
    *(int*) image = 0;
    *(int*) ((nint) image + 384) = width;
    *(int*) ((nint) image + 388) = height;
    *(int*) ((nint) image + 392) = spp;
    *(float*) ((nint) image + 396) = xres;
    *(float*) ((nint) image + 400) = yres;
    sbyte* dest = (sbyte*) ((nint) image + 8);
    int length = 0;
    if (name != null)
    {
      for (; length < 375 && name[length] != 0; ++length)
        dest[length] = name[length];
    }
    dest[length] = 0;
    long bytes = (long) width * height * spp;
    *(int*) ((nint) image + 4) = (int) Module1.@new(bytes >= 0L && bytes <= uint.MaxValue ? (uint) bytes : uint.MaxValue);
    return image;
  }

  /// <summary>
  /// Frees an image's pixel data and its 404-byte block.
  /// </summary>
  internal static unsafe void FreeImage(Image* image)
  {
    if (image == null)
      return;
    Module1.delete((void*) *(int*) ((nint) image + 4));
    Module1.delete((void*) image);
  }

  /// <summary>
  /// The row pass of the separable blur: each of the width pixels' spp samples filtered with the
  /// msize taps (m_cache holds the outermost tap first, the centre last), columns beyond either
  /// end taken from the edge column, written as floats.
  /// </summary>
  internal static unsafe void Gaussian1dRow(byte* source, int width, int spp, float* m_cache, int msize, float* dest)
  {
    int half = msize / 2;
    for (int col = 0; col < width; ++col)
    {
      for (int channel = 0; channel < spp; ++channel)
      {
        float sum = 0.0f;
        for (int offset = -half; offset <= half; ++offset)
        {
          int tap = col + offset;
          if (tap < 0)
            tap = 0;
          else if (tap >= width)
            tap = width - 1;
          sum += m_cache[half - Math.Abs(offset)] * source[tap * spp + channel];
        }
        dest[col * spp + channel] = sum;
      }
    }
  }

  /// <summary>
  /// The column pass: output row outRow from the ring of msize filtered rows (row r at slot r %
  /// msize), rows beyond the top and bottom taken from the edge row, rounded and clamped to bytes.
  /// </summary>
  internal static unsafe void Gaussian1dCol(float* buffer, int width, int spp, float* m_cache, int msize, int outRow, int height, byte* dest)
  {
    int half = msize / 2;
    int rowFloats = width * spp;
    for (int index = 0; index < rowFloats; ++index)
    {
      float sum = 0.0f;
      for (int offset = -half; offset <= half; ++offset)
      {
        int row = outRow + offset;
        if (row < 0)
          row = 0;
        else if (row >= height)
          row = height - 1;
        sum += m_cache[half - Math.Abs(offset)] * buffer[row % msize * rowFloats + index];
      }
      int value = (int) (sum + 0.5f);
      dest[index] = (byte) (value < 0 ? 0 : (value > 255 ? 255 : value));
    }
  }

  /// <summary>
  /// Grows every pixel holding label by the count offsets given (row then column, 8 bytes each):
  /// each pixel those offsets reach from a labelled pixel, inside the image, takes the label.
  /// </summary>
  internal static unsafe void nm(GRAYImage* image, byte label, tagPOINT* offsets, int count)
  {
    int width = *(int*) ((nint) image + 384);
    int height = *(int*) ((nint) image + 388);
    byte* data = (byte*) *(int*) ((nint) image + 4);
    // The labelled pixels are found first, so the growth does not feed on itself.
    byte* seed = (byte*) Module1.@new((uint) (width * height));
    for (int index = 0; index < width * height; ++index)
      seed[index] = data[index] == label ? (byte) 1 : (byte) 0;
    for (int row = 0; row < height; ++row)
    {
      for (int col = 0; col < width; ++col)
      {
        if (seed[row * width + col] == 0)
          continue;
        for (int k = 0; k < count; ++k)
        {
          int r = row + *(int*) ((nint) offsets + k * 8);
          int c = col + *(int*) ((nint) offsets + k * 8 + 4);
          if (r >= 0 && r < height && c >= 0 && c < width)
            data[r * width + c] = label;
        }
      }
    }
    Module1.delete((void*) seed);
  }

  /// <summary>
  /// How far aline is from continuing line: the gap between their extents along the lines (the
  /// column for dir 0, the row otherwise) over maxGap, or the mean distance of aline's end points
  /// from line over maxDist, whichever is larger; 1000 when either is shorter than minLen.
  /// </summary>
  internal static unsafe float matchDist(LINE* line, LINE* aline, int dir, int minLen, float maxGap, float maxDist)
  {
    int along = dir == 0 ? 16 : 12;
    float a1 = *(float*) ((nint) line + along);
    float a2 = *(float*) ((nint) line + along + 8);
    float b1 = *(float*) ((nint) aline + along);
    float b2 = *(float*) ((nint) aline + along + 8);
    float aLow = Math.Min(a1, a2);
    float aHigh = Math.Max(a1, a2);
    float bLow = Math.Min(b1, b2);
    float bHigh = Math.Max(b1, b2);
    if (aHigh - aLow < minLen || bHigh - bLow < minLen)
      return 1000f;
    float gap = Math.Max(0.0f, Math.Max(aLow, bLow) - Math.Min(aHigh, bHigh));
    double theta = *(float*) line * (Math.PI / 180.0);
    double rho = *(float*) ((nint) line + 4);
    double d1 = Math.Abs(*(float*) ((nint) aline + 12) * Math.Cos(theta) + *(float*) ((nint) aline + 16) * Math.Sin(theta) - rho);
    double d2 = Math.Abs(*(float*) ((nint) aline + 20) * Math.Cos(theta) + *(float*) ((nint) aline + 24) * Math.Sin(theta) - rho);
    return (float) Math.Max(gap / maxGap, (d1 + d2) * 0.5 / maxDist);
  }

  /// <summary>
  /// The direction, in radians, that halves the angle between the two segments, both taken the
  /// same way round.
  /// </summary>
  internal static unsafe float computeBiSector(DPoint* line1p1, DPoint* line1p2, DPoint* line2p1, DPoint* line2p2, VP* vp)
  {
    double dx1 = *(float*) line1p2 - *(float*) line1p1;
    double dy1 = *(float*) ((nint) line1p2 + 4) - *(float*) ((nint) line1p1 + 4);
    double dx2 = *(float*) line2p2 - *(float*) line2p1;
    double dy2 = *(float*) ((nint) line2p2 + 4) - *(float*) ((nint) line2p1 + 4);
    double len1 = Math.Sqrt(dx1 * dx1 + dy1 * dy1);
    double len2 = Math.Sqrt(dx2 * dx2 + dy2 * dy2);
    if (dx1 * dx2 + dy1 * dy2 < 0.0)
      len2 = -len2;
    return (float) Math.Atan2(dy1 / len1 + dy2 / len2, dx1 / len1 + dx2 / len2);
  }

  /// <summary>
  /// A copy of the image with the four lines given (a quadrilateral's sides) drawn across it one
  /// pixel wide at 255, stepping along the axis in which each changes faster.
  /// </summary>
  internal static unsafe Image* mo(Image* image, LINE* lines)
  {
    int width = *(int*) ((nint) image + 384);
    int height = *(int*) ((nint) image + 388);
    int spp = *(int*) ((nint) image + 392);
    Image* copy = Module1.InitImage((Image*) Module1.@new(404U), width, height, spp, *(float*) ((nint) image + 396), *(float*) ((nint) image + 400), (sbyte*) ((nint) image + 8));
    byte* data = (byte*) *(int*) ((nint) copy + 4);
    Buffer.MemoryCopy((void*) *(int*) ((nint) image + 4), data, (long) width * height * spp, (long) width * height * spp);
    for (int index = 0; index < 4; ++index)
    {
      double theta = *(float*) ((nint) lines + index * 32) * (Math.PI / 180.0);
      double rho = *(float*) ((nint) lines + index * 32 + 4);
      double cos = Math.Cos(theta);
      double sin = Math.Sin(theta);
      bool alongRows = Math.Abs(cos) < Math.Abs(sin);
      int steps = alongRows ? height : width;
      for (int step = 0; step < steps; ++step)
      {
        int row = alongRows ? step : (int) Math.Round((rho - step * sin) / cos);
        int col = alongRows ? (int) Math.Round((rho - step * cos) / sin) : step;
        if (row < 0 || row >= height || col < 0 || col >= width)
          continue;
        for (int channel = 0; channel < spp; ++channel)
          data[(row * width + col) * spp + channel] = byte.MaxValue;
      }
    }
    return copy;
  }

  /// <summary>
  /// Cleans a grey page in place, as Enhance cleans a colour one.
  /// </summary>
  internal static unsafe void px(Image* image)
  {
    Module1.CleanPage(image);
  }

  /// <summary>
  /// Whitens the paper and raises the contrast of a grey or colour page in place: the paper's
  /// background, a reduced copy (32 pixels on its shorter side) blurred, is divided out so that
  /// the paper turns white and its shading goes, then an S-curve pushes ink and paper apart. A
  /// page under 32 pixels on a side only gets the curve.
  /// </summary>
  internal static unsafe void CleanPage(Image* page)
  {
    int width = *(int*) ((nint) page + 384);
    int height = *(int*) ((nint) page + 388);
    bool colour = *(int*) ((nint) page + 392) == 3;
    int shorter = Math.Min(width, height);
    if (shorter >= 32)
    {
      double scale = 32.0 / shorter;
      if (colour)
      {
        RGBImage* surface = Module1.ResizeBoxRgb((RGBImage*) page, scale);
        Module1.GaussianBlurRgbInPlace(surface, 7, 1f);
        Module1.NormalizeBySurfaceRgb((RGBImage*) page, surface);
        Module1.FreeImage((Image*) surface);
      }
      else
      {
        GRAYImage* surface = Module1.ResizeBoxGray((GRAYImage*) page, scale);
        Module1.GaussianBlurGrayInPlace(surface, 7, 1f);
        Module1.NormalizeBySurfaceGray((GRAYImage*) page, surface);
        Module1.FreeImage((Image*) surface);
      }
    }
    byte* lut = stackalloc byte[256];
    Module1.MakeBrightContrastLUT(lut, 10, 40);
    if (colour)
      Module1.ApplyLutRgb((RGBImage*) page, lut);
    else
      Module1.ApplyLutGray((GRAYImage*) page, lut);
  }

  /// <summary>
  /// An RGBImage, 3 bytes a pixel, of the DocEnhanceImage's pixels (4 bytes each: R, G, B and one
  /// unused).
  /// </summary>
  internal static unsafe RGBImage* ConvertDocEnhanceImageToRGBImage(DocEnhanceImage image)
  {
    int width = image.Width;
    int height = image.Height;
    RGBImage* rgb = Module1.qn((RGBImage*) Module1.@new(404U), width, height, 72f, 72f, null);
    byte* dest = (byte*) *(int*) ((nint) rgb + 4);
    byte[] pixels = image.GetPixelArray();
    for (int index = 0; index < width * height; ++index)
    {
      dest[index * 3] = pixels[index * 4];
      dest[index * 3 + 1] = pixels[index * 4 + 1];
      dest[index * 3 + 2] = pixels[index * 4 + 2];
    }
    return rgb;
  }
}
