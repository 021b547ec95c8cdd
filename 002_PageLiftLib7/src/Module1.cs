/*
 * Gathers pixel routines that work on raw image blocks, where the int at byte 384 is the width,
 * 388 the height, 392 the bytes per pixel and the int at 4 the address of tightly packed rows,
 * together with the module's startup and shutdown bookkeeping. The image routines sample, resize,
 * blur, remap tones through 256-entry tables, estimate background from a mask, fit and match lines
 * and score quadrilateral corners. The blur routines share makeGaussian_1Dx1D and a ring of
 * filtered rows. On the runtime side, Initialize counts a domain in lz before calling sp, and
 * DomainUnload or Cleanup count it back, calling ss only when the count reaches zero.
 */
using b;
using PageLiftLib7;
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;

#pragma warning disable 0649

#nullable disable
internal partial class Module1
{
  /// <summary>
  /// Set to 1 by DomainUnload through Interlocked.Exchange, so only the first unload after
  /// initialization runs the teardown; ResetModuleUninitialized returns it to 0.
  /// </summary>
  [FixedAddressValueType]
  internal static int moduleUninitialized;
  /// <summary>
  /// Returned to NotStarted by ResetVtableInitState; nativeInitState, perAppDomainInitState and
  /// perProcessInitState below each have their own Reset method doing the same.
  /// </summary>
  [FixedAddressValueType]
  internal static Progress.State vtableInitState;
  [FixedAddressValueType]
  internal static bool defaultDomainFlag;
  [FixedAddressValueType]
  internal static Progress.State nativeInitState;
  /// <summary>
  /// DomainUnload does nothing while this is 0; ResetModuleInitialized sets it back to 0.
  /// </summary>
  [FixedAddressValueType]
  internal static int moduleInitialized;
  [FixedAddressValueType]
  internal static Progress.State perAppDomainInitState;
  [FixedAddressValueType]
  internal static Progress.State perProcessInitState;
  /// <summary>
  /// Entry capacity of the application-domain exit list; _initatexit_app_domain sets it to 32, the
  /// number of 4-byte entries that fit its 128-byte block.
  /// </summary>
  [FixedAddressValueType]
  internal static uint __exit_list_size_app_domain;
  /// <summary>
  /// Start of that list, stored in EncodePointer form, so it has to pass through DecodePointer
  /// before it can be dereferenced.
  /// </summary>
  [FixedAddressValueType]
  internal static unsafe delegate*<void> * __onexitbegin_app_domain;
  /// <summary>
  /// End of the list; _initatexit_app_domain sets it equal to the start, so nothing lies between
  /// the two at first.
  /// </summary>
  [FixedAddressValueType]
  internal static unsafe delegate*<void> * __onexitend_app_domain;
  /// <summary>
  /// GCHandle value kept as a raw pointer; GetLockHandle turns it back into a GCHandle, and
  /// SetLockObject clears it before handing the new object to tf.
  /// </summary>
  [FixedAddressValueType]
  internal static unsafe void* lockHandle;
  /// <summary>
  /// Count of outstanding lock references: AddLockReference raises it, and ReleaseLockReference
  /// lowers it and calls ti when it reaches 0.
  /// </summary>
  [FixedAddressValueType]
  internal static int lockRefCount;

  /// <summary>
  /// Windows pointer encoding pair: EncodePointer scrambles a pointer with a per-process secret and
  /// DecodePointer reverses it; the exit-list setup below stores its list pointers in encoded form.
  /// </summary>
  [DllImport("KERNEL32.dll", EntryPoint = "DecodePointer")]
  [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
  [SuppressUnmanagedCodeSecurity]
  [SecurityCritical]
  public static extern unsafe void* DecodePointer(void* Ptr);

  [DllImport("KERNEL32.dll", EntryPoint = "EncodePointer")]
  [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
  [SecurityCritical]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe void* EncodePointer(void* Ptr);

  /// <summary>
  /// C runtime entry points bound with the cdecl convention; of these, _cexit is called from
  /// ExitCallback.
  /// </summary>
  [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe _iobuf* __iob_func();

  [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe int strcpy_s(sbyte* p0, uint p1, sbyte* p2);

  [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern int clock();

  [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern void exit(int p0);

  [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe void* _getFiberPtrId();

  [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern void _amsg_exit(int p0);

  [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern void __security_init_cookie();

  [DllImport("KERNEL32.DLL", CallingConvention = CallingConvention.StdCall, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern void Sleep(uint p0);

  [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern void _cexit();

  [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern void terminate();

  [DllImport("VCRUNTIME140.DLL", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, PreserveSig = true, SetLastError = true)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

  /// <summary>
  /// Stores the cosine of a fixed angle constant, narrowed to float, in cg; every InitCos40_n
  /// method applies this same constant and cast to its own field.
  /// </summary>
  internal static void InitCos40_1()
  {
    Module1.cg = (float) Math.Cos(0.6981311111111111);
  }

  /// <summary>
  /// Stores the cosine of a second, smaller constant at double precision in cc; every InitCos3_n
  /// method repeats this for its own field.
  /// </summary>
  internal static void InitCos3_1()
  {
    Module1.cc = Math.Cos(0.05235987715423107);
  }

  /// <summary>
  /// Writes spp bytes for the sample at fractional row y and column x. Interior points are blended
  /// from their 2x2 neighbourhood, while points near or past an edge copy the nearest clamped
  /// pixel. The caller must supply at least spp bytes at output.
  /// </summary>
  internal static unsafe void BilinearSample(Image* image, double y, double x, int spp, byte* output)
  {
    int row = (int) y;
    int col = (int) x;
    int width;
    // Truncation toward zero makes any y in (-1,1) give row 0, which also lands in the edge path;
    // only rows 1 through height-2 get blending.
    if (row >= 1)
    {
      width = *(int*) ((nint) image + 384);
      // The +1 neighbour has to exist in both directions, hence row+1 < height and col+1 < width.
      if (row + 1 < *(int*) ((nint) image + 388) && col >= 1 && col + 1 < width)
      {
        double fy = y - row;
        double fx = x - col;
        // Row stride is bytes per pixel times width, so rows carry no padding.
        int stride = *(int*) ((nint) image + 392) * width;
        int offset = col * spp;
        int data = *(int*) ((nint) image + 4);
        // top and bottom point at channel 0 of the left-hand pixel in rows row and row+1; top[spp]
        // is the same channel one pixel to the right.
        byte* top = (byte*) (stride * row + data + offset);
        byte* bottom = (byte*) (stride * (row + 1) + data + offset);
        double wy = 1.0 - fy;
        double wx = 1.0 - fx;
        for (int k = 0; k < spp; ++k)
        {
          // Example: y = 2.25 and x = 3.5 give fy 0.25 and fx 0.5. With top pixels 100 and 200 and
          // bottom pixels 0 and 0, value = 150*0.75 + 0*0.25 + 0.5 = 113; the added 0.5 makes the
          // later cast round.
          double value = (top[spp] * fx + top[0] * wx) * wy + (bottom[spp] * fx + bottom[0] * wx) * fy + 0.5;
          if (value < 0.0)
            value = 0.0;
          else if (value > 255.0)
            value = 255.0;
          output[k] = (byte) (uint) value;
          // Stepping both pointers once per channel keeps top[spp] aligned with the channel being
          // blended.
          ++top;
          ++bottom;
        }
        return;
      }
    }
    else
      row = 0;
    // Edge path: row was set to 0 if it was below 1 and is capped at height-1 here. col is clamped
    // the same way, and the pixel is then copied without blending.
    int height = *(int*) ((nint) image + 388);
    if (row >= height)
      row = height - 1;
    col = col >= 1 ? col : 0;
    width = *(int*) ((nint) image + 384);
    if (col >= width)
      col = width - 1;
    byte* source = (byte*) (*(int*) ((nint) image + 392) * width * row + col * spp + *(int*) ((nint) image + 4));
    for (int k = 0; k < spp; ++k)
      output[k] = source[k];
  }

  /// <summary>
  /// Computes the area of the quadrilateral whose four corners are stored as consecutive int x, y
  /// pairs, 8 bytes per corner, in order around the shape. It splits the shape along the 0-2
  /// diagonal into triangles 0-1-2 and 0-2-3 and adds their Heron areas.
  /// </summary>
  internal static unsafe double computeQuadArea(tagPOINT* corner)
  {
    int x0 = *(int*) corner;
    int y0 = *(int*) ((nint) corner + 4);
    int x1 = *(int*) ((nint) corner + 8);
    int y1 = *(int*) ((nint) corner + 12);
    int x2 = *(int*) ((nint) corner + 16);
    int y2 = *(int*) ((nint) corner + 20);
    int x3 = *(int*) ((nint) corner + 24);
    int y3 = *(int*) ((nint) corner + 28);
    // Coordinate differences are converted to float and the side lengths rounded to float, so the
    // result carries single precision.
    double dx = (float) (x0 - x1);
    double side01 = (float) Math.Sqrt((float) ((float) ((y0 - y1) * (y0 - y1)) + dx * dx));
    dx = (float) (x1 - x2);
    double side12 = (float) Math.Sqrt((float) ((float) ((y1 - y2) * (y1 - y2)) + dx * dx));
    dx = (float) (x0 - x2);
    double diagonal = (float) Math.Sqrt((float) ((float) ((y0 - y2) * (y0 - y2)) + dx * dx));
    // Heron's formula: s is half the perimeter of triangle 0-1-2 and its area is
    // sqrt(s(s-a)(s-b)(s-c)). Example: a 10 by 10 square gives sides 10 and 10, diagonal 14.142
    // and s 17.071, so the area is sqrt(17.071*7.071*7.071*2.929) = 50, and the whole quad is 100.
    double s = (side12 + side01 + diagonal) * 0.5;
    double area1 = Math.Sqrt((s - side01) * s * (s - side12) * (s - diagonal));
    dx = (float) (x3 - x2);
    double side23 = (float) Math.Sqrt((float) ((float) ((y3 - y2) * (y3 - y2)) + dx * dx));
    dx = (float) (x0 - x3);
    double side30 = (float) Math.Sqrt((float) ((float) ((y0 - y3) * (y0 - y3)) + dx * dx));
    // The second triangle reuses the shared diagonal computed above.
    s = (side23 + diagonal + side30) * 0.5;
    return Math.Sqrt((s - diagonal) * s * (s - side23) * (s - side30)) + area1;
  }

  internal static void InitCos40_2()
  {
    Module1.ct = (float) Math.Cos(0.6981311111111111);
  }

  internal static void InitCos3_2()
  {
    Module1.co = Math.Cos(0.05235987715423107);
  }

  internal static void InitCos40_3()
  {
    Module1.dk = (float) Math.Cos(0.6981311111111111);
  }

  internal static void InitCos3_3()
  {
    Module1.dg = Math.Cos(0.05235987715423107);
  }

  /// <summary>
  /// Zeroes weak values in place in a width by height float gradient map. Values in a 30-pixel
  /// frame around the border must reach the stricter thH; values inside must reach thL.
  /// </summary>
  internal static unsafe void ShrinkGradient(
    float* grad,
    int width,
    int height,
    float thH,
    float thL)
  {
    float* value;
    int row = 0;
    if (0 < height)
    {
      float* rowPtr;
      int rowBytes = width * 4;
      rowPtr = grad;
      do
      {
        value = rowPtr;
        int col = 0;
        if (0 < width)
        {
          do
          {
            // The interior is rows and columns 30 through size-30 inclusive. For width 100 that
            // means columns 30 to 70; columns 0-29 and 71-99 use thH.
            if (row >= 30 && row <= height - 30 && col >= 30 && col <= width - 30)
            {
              if (*value < thL)
                *value = 0.0f;
            }
            else if (*value < thH)
              *value = 0.0f;
            col = col + 1;
            value = value + 1;
          }
          while (col < width);
        }
        row = row + 1;
        // Rows lie width floats apart, so the row pointer advances by width*4 bytes.
        rowPtr = (float*) (rowBytes + (nint) rowPtr);
      }
      while (row < height);
    }
  }

  /// <summary>
  /// Estimates the background from a mask seg of the same size as image. It finds the mean gray
  /// under mask value 255, the fraction of the image the mask covers, and how fully the mask fills
  /// each border quarter. Returns 0 without writing bgi when seg is null or the sizes differ,
  /// otherwise 1.
  /// </summary>
  internal static unsafe int ComputeBackgroundInfo(GRAYImage* image, GRAYImage* seg, BGInfo* bgi)
  {
    if (seg != null)
    {
      int height = *(int*) ((nint) image + 388);
      if (*(int*) ((nint) seg + 388) == height)
      {
        int segWidth = *(int*) ((nint) seg + 384);
        int width = *(int*) ((nint) image + 384);
        if (segWidth == width)
        {
          int segStride = *(int*) ((nint) seg + 392) * segWidth;
          int segData = *(int*) ((nint) seg + 4);
          double sum = 0.0;
          int count = 0;
          // The first pass sums image bytes where the mask byte equals 255; other mask values are
          // ignored.
          for (int row = 0; row < height; ++row)
          {
            byte* mask = (byte*) (segData + segStride * row);
            byte* pixel = (byte*) (*(int*) ((nint) image + 392) * width * row + *(int*) ((nint) image + 4));
            for (int col = 0; col < width; ++col)
            {
              if (mask[col] == byte.MaxValue)
              {
                sum = pixel[col] + sum;
                ++count;
              }
            }
          }
          // coverage starts at 1 and becomes the smallest fill ratio among the top, bottom, left
          // and right quarter bands.
          float coverage = 1f;
          // For height 100, bandRows is 25, so the top band is rows 0-24 and the bottom band rows
          // 75-99.
          int bandRows = height / 4;
          int topCount = 0;
          for (int row = 0; row < bandRows; ++row)
          {
            byte* mask = (byte*) (segData + segStride * row);
            for (int col = 0; col < width; ++col)
            {
              if (mask[col] == byte.MaxValue)
                ++topCount;
            }
          }
          float bandArea = width * bandRows;
          // With height below 4, bandRows is 0 and the ratio is 0/0, a NaN. Comparisons with NaN
          // are false, so such a band leaves coverage unchanged; the side bands behave the same
          // for width below 4.
          float ratio = (float) ((double) (float) topCount / (double) bandArea);
          if (ratio < 1f)
            coverage = ratio;
          int bottomCount = 0;
          for (int row = height - bandRows; row < height; ++row)
          {
            byte* mask = (byte*) (segData + segStride * row);
            for (int col = 0; col < width; ++col)
            {
              if (mask[col] == byte.MaxValue)
                ++bottomCount;
            }
          }
          ratio = (float) ((double) (float) bottomCount / (double) bandArea);
          if (ratio < coverage)
            coverage = ratio;
          // Side bands are width/4 columns wide and span the full height.
          int bandCols = width / 4;
          int leftCount = 0;
          for (int row = 0; row < height; ++row)
          {
            byte* mask = (byte*) (segData + segStride * row);
            for (int col = 0; col < bandCols; ++col)
            {
              if (mask[col] == byte.MaxValue)
                ++leftCount;
            }
          }
          float sideArea = height * bandCols;
          ratio = (float) ((double) (float) leftCount / (double) sideArea);
          if (ratio < coverage)
            coverage = ratio;
          int rightCount = 0;
          for (int row = 0; row < height; ++row)
          {
            byte* mask = (byte*) (segData + segStride * row);
            for (int col = width - bandCols; col < width; ++col)
            {
              if (mask[col] == byte.MaxValue)
                ++rightCount;
            }
          }
          ratio = (float) ((double) (float) rightCount / (double) sideArea);
          if (ratio < coverage)
            coverage = ratio;
          // With no masked pixels every output is zeroed instead of dividing by zero.
          if (count == 0)
          {
            *(byte*) ((nint) bgi + 9) = 0;
            *(byte*) ((nint) bgi + 10) = 0;
            *(byte*) ((nint) bgi + 11) = 0;
            *(byte*) ((nint) bgi + 8) = 0;
            *(float*) bgi = 0f;
            *(float*) ((nint) bgi + 4) = 0f;
          }
          else
          {
            // The mean is truncated to a byte (sum 503 over 2 pixels gives 251) and copied to
            // bytes 8 through 11. The float at 0 receives the masked count over width*height, and
            // the float at 4 the band coverage.
            byte level = (byte) (uint) (sum / count);
            *(byte*) ((nint) bgi + 8) = level;
            *(byte*) ((nint) bgi + 9) = level;
            *(byte*) ((nint) bgi + 10) = level;
            *(byte*) ((nint) bgi + 11) = level;
            *(float*) bgi = (float) ((double) (float) count / (double) (float) (*(int*) ((nint) image + 384) * *(int*) ((nint) image + 388)));
            *(float*) ((nint) bgi + 4) = coverage;
          }
          return 1;
        }
      }
    }
    return 0;
  }

  /// <summary>
  /// Fills 256 bytes at lut with (i/255)^cgamma*255, truncated. With cgamma 2, entry 128 becomes 64
  /// (0.502^2*255 = 64.25); a cgamma below 1 raises midtones instead.
  /// </summary>
  internal static unsafe void MakeContrastLUT(byte* lut, float cgamma)
  {
    int index = 0;
    do
    {
      *(byte*) (index + (nint) lut) = (byte) (uint) (double) (float) ((float) Math.Pow((float) (index / 255.0), cgamma) * 255.0);
      index = index + 1;
    }
    while (index < 256);
  }

  internal static float sRGB2Linear(byte bSRGB)
  {
    // Decodes sRGB on a 0..255 scale. Codes of 10 and above use the ((c/255+0.055)/1.055)^2.4
    // curve, and lower codes the linear c/12.92 segment; the two pieces meet near 0.77 at code 10,
    // and code 128 gives about 55.1.
    return bSRGB >= 10 ? (float) (Math.Pow(((double) bSRGB / (double) byte.MaxValue + 0.055) / 1.055, 2.4) * (double) byte.MaxValue) : (float) ((double) bSRGB / (double) byte.MaxValue / 12.92 * (double) byte.MaxValue);
  }

  /// <summary>
  /// Converts three linear RGB floats on a 0..255 scale to CIE L*a*b* using the sRGB/D65 matrix. X
  /// and Z are divided by the white point, so white (255,255,255) gives L 100 and a = b = 0.
  /// </summary>
  internal static unsafe void linRGB2LAB(float* linRGB, float* LAB)
  {
    double red = *linRGB / 255.0;
    double green = *(float*) ((nint) linRGB + 4) / 255.0;
    double blue = *(float*) ((nint) linRGB + 8) / 255.0;
    double x = (green * 0.357585 + red * 0.412411 + blue * 0.180454) / 0.95045;
    double y = green * 0.715169 + red * 0.212649 + blue * 0.072182;
    double z = (green * 0.119195 + red * 0.019332 + blue * 0.95039) / 1.088917;
    double lightness;
    // Below the 0.008856 threshold the cube root is replaced by a straight segment (903.3*Y for L,
    // 7.787t plus a constant for the others), which keeps dark colours off the steep part of the
    // cube-root curve.
    if (y > 0.008856)
      lightness = Math.Pow(y, 0.333333333) * 116.0 - 16.0;
    else
      lightness = y * 903.3;
    *LAB = (float) lightness;
    x = x > 0.008856 ? Math.Pow(x, 0.33333333333) : x * 7.787 + 0.13793103448275862;
    y = y > 0.008856 ? Math.Pow(y, 0.33333333333) : y * 7.787 + 0.13793103448275862;
    z = z > 0.008856 ? Math.Pow(z, 0.33333333333) : z * 7.787 + 0.13793103448275862;
    *(float*) ((nint) LAB + 4) = (float) ((x - y) * 500.0);
    *(float*) ((nint) LAB + 8) = (float) ((y - z) * 200.0);
  }

  /// <summary>
  /// Maps every byte of an image with three bytes per pixel through lut in place; lut needs 256
  /// entries. Row starts use the bytes-per-pixel field at 392, but the inner step is fixed at 3.
  /// </summary>
  internal static unsafe void ApplyLutRgb(RGBImage* image, byte* lut)
  {
    int col;
    int row = 0;
    if (0 < *(int*) ((nint) image + 388))
    {
      int width = *(int*) ((nint) image + 384);
      do
      {
        byte* pixel = (byte*) (width * row * *(int*) ((nint) image + 392) + *(int*) ((nint) image + 4));
        col = 0;
        if (0 < width)
        {
          do
          {
            pixel[0] = lut[pixel[0]];
            pixel[1] = lut[pixel[1]];
            pixel[2] = lut[pixel[2]];
            pixel = pixel + 3;
            col = col + 1;
            // Width is reread from the image after each pixel, and the loop bound follows that
            // value.
            width = *(int*) ((nint) image + 384);
          }
          while (col < width);
        }
        row = row + 1;
      }
      while (row < *(int*) ((nint) image + 388));
    }
  }

  /// <summary>
  /// Single-byte-per-pixel counterpart of ApplyLutRgb, with the same row addressing and lut size.
  /// </summary>
  internal static unsafe void ApplyLutGray(GRAYImage* image, byte* lut)
  {
    int col;
    int row = 0;
    if (0 < *(int*) ((nint) image + 388))
    {
      int width = *(int*) ((nint) image + 384);
      do
      {
        byte* pixel = (byte*) (width * row * *(int*) ((nint) image + 392) + *(int*) ((nint) image + 4));
        col = 0;
        if (0 < width)
        {
          do
          {
            *pixel = lut[*pixel];
            pixel = pixel + 1;
            col = col + 1;
            width = *(int*) ((nint) image + 384);
          }
          while (col < width);
        }
        row = row + 1;
      }
      while (row < *(int*) ((nint) image + 388));
    }
  }

  /// <summary>
  /// Builds a 256-entry tone curve in which brightness shifts the input and narrows the live range,
  /// and contrast bends an S-curve about the midpoint of that range. Both arguments are clamped to
  /// -100..100 first.
  /// </summary>
  internal static unsafe void MakeBrightContrastLUT(
    byte* lut,
    int brightness,
    int contrast)
  {
    if (brightness > 100)
      brightness = 100;
    else
      brightness = brightness >= -100 ? brightness : -100;
    if (contrast > 100)
      contrast = 100;
    else if (contrast < -100)
      contrast = -100;
    // power runs from 1 to 3 for contrast 0..100 and from 1/3 up to 1 for -100..0; for example,
    // contrast -50 gives 1/(1+1) = 0.5.
    double power = contrast >= 0 ? contrast * 0.02 + 1.0 : 1.0 / (1.0 - contrast * 0.02);
    int low;
    int high;
    // Positive brightness lowers the level that saturates to 255 (brightness 50 puts high at 205);
    // negative brightness raises the level that clips to 0.
    if (brightness >= 0)
    {
      low = 0;
      high = 255 - brightness;
    }
    else
    {
      low = -brightness;
      high = 255;
    }
    int range = high - low;
    double mid = (high + low) * 0.5;
    for (int index = 0; index < 256; ++index)
    {
      // Shifted inputs at or beyond either limit saturate, so the curve below only sees values
      // strictly between low and high.
      int value = index + brightness;
      if (value >= high)
        lut[index] = byte.MaxValue;
      else if (value <= low)
        lut[index] = 0;
      else
      {
        double level = value;
        // normalized spans -1 at low to +1 at high. Example with brightness 0 and contrast 50:
        // power is 2, index 191 gives normalized 0.498, and (2 - 0.502^2)*127.5 = 222.9 is stored
        // as 223. Contrast 0 gives power 1 and the identity table.
        double normalized = (level - mid) * 2.0 / range;
        double result;
        if (level > mid)
          result = (2.0 - Math.Pow(1.0 - normalized, power)) * 127.5;
        else
          result = Math.Pow(normalized + 1.0, power) * 127.5;
        if (result < 0.0)
          lut[index] = 0;
        else if (result > 255.0)
          lut[index] = byte.MaxValue;
        else
          lut[index] = (byte) (uint) (result + 0.5);
      }
    }
  }

  /// <summary>
  /// Divides each RGB channel of image by a reference surface csurface, which may be smaller and is
  /// sampled by nearest neighbour. Returns 0 when csurface is null or the index table is null;
  /// otherwise it changes image in place and returns 1.
  /// </summary>
  internal static unsafe int NormalizeBySurfaceRgb(RGBImage* image, RGBImage* csurface)
  {
    if (csurface == null)
      return 0;
    int height = *(int*) ((nint) image + 388);
    // The height ratio scales both rows and columns, so the surface is taken to share the image's
    // aspect ratio.
    float ratio = (float) ((double) (float) *(int*) ((nint) csurface + 388) / (double) (float) height);
    int width = *(int*) ((nint) image + 384);
    int size = height <= width ? width : height;
    // One table of max(width, height) ushort entries serves both rows and columns. The request is
    // size*2 bytes, or uint.MaxValue when size is negative.
    ushort* table = (ushort*) Module1.@new((uint) ((uint) size <= 2147483647U ? size << 1 : -1));
    if (table == null)
      return 0;
    for (int index = 0; index < size; ++index)
      table[index] = (ushort) (uint) ((double) (float) index * (double) ratio + 0.5);
    for (int row = 0; row < *(int*) ((nint) image + 388); ++row)
    {
      ushort surfaceRowIndex = table[row];
      int surfaceHeight = *(int*) ((nint) csurface + 388);
      // Rounding can land one past the surface, so the index is clamped to its last row; columns
      // get the same clamp below.
      if (surfaceRowIndex >= surfaceHeight)
        surfaceRowIndex = (ushort) (surfaceHeight - 1);
      byte* surfaceRow = (byte*) (surfaceRowIndex * *(int*) ((nint) csurface + 384) * *(int*) ((nint) csurface + 392) + *(int*) ((nint) csurface + 4));
      width = *(int*) ((nint) image + 384);
      byte* pixel = (byte*) (width * row * *(int*) ((nint) image + 392) + *(int*) ((nint) image + 4));
      for (int col = 0; col < *(int*) ((nint) image + 384); ++col)
      {
        ushort surfaceCol = table[col];
        int surfaceWidth = *(int*) ((nint) csurface + 384);
        if (surfaceCol >= surfaceWidth)
          surfaceCol = (ushort) (surfaceWidth - 1);
        for (int channel = 0; channel < 3; ++channel)
        {
          byte value = *pixel;
          // Per-channel rules: 0 stays 0, a reference of 0 gives 0, a value above the reference
          // gives 255, and anything else becomes value*255/reference truncated (100 over 200 gives
          // 127).
          if (value != 0)
          {
            int reference = surfaceRow[surfaceCol * 3 + channel];
            if (reference == 0)
              *pixel = 0;
            else if (value > reference)
              *pixel = byte.MaxValue;
            else
            {
              int scaled = value * 255 / reference;
              *pixel = (byte) (scaled <= 255 ? scaled : 255);
            }
          }
          ++pixel;
        }
      }
    }
    Module1.delete((void*) table);
    return 1;
  }

  /// <summary>
  /// Gray counterpart using one byte per pixel, with the same table and clamping. It tests the
  /// reference before the value, but the results match the RGB rules.
  /// </summary>
  internal static unsafe int NormalizeBySurfaceGray(GRAYImage* image, GRAYImage* surface)
  {
    if (surface == null)
      return 0;
    int height = *(int*) ((nint) image + 388);
    float ratio = (float) ((double) (float) *(int*) ((nint) surface + 388) / (double) (float) height);
    int width = *(int*) ((nint) image + 384);
    int size = height <= width ? width : height;
    ushort* table = (ushort*) Module1.@new((uint) ((uint) size <= 2147483647U ? size << 1 : -1));
    if (table == null)
      return 0;
    for (int index = 0; index < size; ++index)
      table[index] = (ushort) (uint) ((double) (float) index * (double) ratio + 0.5);
    for (int row = 0; row < *(int*) ((nint) image + 388); ++row)
    {
      ushort surfaceRowIndex = table[row];
      int surfaceHeight = *(int*) ((nint) surface + 388);
      if (surfaceRowIndex >= surfaceHeight)
        surfaceRowIndex = (ushort) (surfaceHeight - 1);
      byte* surfaceRow = (byte*) (surfaceRowIndex * *(int*) ((nint) surface + 384) * *(int*) ((nint) surface + 392) + *(int*) ((nint) surface + 4));
      width = *(int*) ((nint) image + 384);
      byte* pixel = (byte*) (width * row * *(int*) ((nint) image + 392) + *(int*) ((nint) image + 4));
      for (int col = 0; col < *(int*) ((nint) image + 384); ++col)
      {
        ushort surfaceCol = table[col];
        int surfaceWidth = *(int*) ((nint) surface + 384);
        if (surfaceCol >= surfaceWidth)
          surfaceCol = (ushort) (surfaceWidth - 1);
        byte reference = surfaceRow[surfaceCol];
        if (reference == 0)
        {
          *pixel = 0;
        }
        else
        {
          byte value = *pixel;
          if ((uint) value > (uint) reference)
            *pixel = byte.MaxValue;
          else if (value == 0)
            *pixel = 0;
          else
            *pixel = (byte) (value * 255 / reference);
        }
        ++pixel;
      }
    }
    Module1.delete((void*) table);
    return 1;
  }

  /// <summary>
  /// Collects every (dy, dx) with dx²+dy² ≤ r² as 8-byte pairs, dy first, and passes them with
  /// image and label to nm, then deletes the list. r = 1 yields 5 offsets and r = 2 yields 13.
  /// </summary>
  internal static unsafe void ApplyLabelDisk(GRAYImage* image, byte label, int r)
  {
    uint cells = (uint) ((r * 2 + 1) * (r * 2 + 1));
    // The buffer is sized for the full (2r+1)² square, the most the disk can hold; only the count
    // of points inside the disk is passed on.
    tagPOINT* offsets = (tagPOINT*) Module1.@new(cells <= 536870911U ? cells << 3 : uint.MaxValue);
    int radiusSquared = r * r;
    int count = 0;
    for (int dy = -r; dy <= r; ++dy)
    {
      for (int dx = -r; dx <= r; ++dx)
      {
        if (dx * dx + dy * dy <= radiusSquared)
        {
          *(int*) ((nint) offsets + count * 8) = dy;
          *(int*) ((nint) offsets + count * 8 + 4) = dx;
          ++count;
        }
      }
    }
    Module1.nm(image, label, offsets, count);
    Module1.delete((void*) offsets);
  }

  internal static void InitCos40_4()
  {
    Module1.du = (float) Math.Cos(0.6981311111111111);
  }

  internal static void InitCos3_4()
  {
    Module1.dq = Math.Cos(0.05235987715423107);
  }

  internal static void InitCos40_5()
  {
    Module1.ee = (float) Math.Cos(0.6981311111111111);
  }

  internal static void InitCos3_5()
  {
    Module1.ea = Math.Cos(0.05235987715423107);
  }

  internal static void InitCos40_6()
  {
    Module1.en = (float) Math.Cos(0.6981311111111111);
  }

  internal static void InitCos3_6()
  {
    Module1.ej = Math.Cos(0.05235987715423107);
  }

  internal static void InitCos40_7()
  {
    Module1.fb = (float) Math.Cos(0.6981311111111111);
  }

  internal static void InitCos3_7()
  {
    Module1.ew = Math.Cos(0.05235987715423107);
  }

  /// <summary>
  /// Turns a float gradient map of gWidth by gHeight into a new byte image, scaled so the largest
  /// value maps to 255. Returns null when grad is null.
  /// </summary>
  internal static unsafe GRAYImage* MapGradientToImage(float* grad, int gWidth, int gHeight)
  {
    if (grad == null)
      return null;
    // A 404-byte block is handed to pn along with the size and two 72 values. If pn throws,
    // constructed is still false, so the finally block deletes the block before the exception
    // continues.
    GRAYImage* memory = (GRAYImage*) Module1.@new(404U);
    GRAYImage* image;
    bool constructed = false;
    try
    {
      if (memory != null)
        image = Module1.pn(memory, gWidth, gHeight, 72f, 72f, null);
      else
        image = null;
      constructed = true;
    }
    finally
    {
      if (!constructed)
        Module1.delete((void*) memory);
    }
    double maxValue = 0.0;
    float* rowPtr = grad;
    for (int row = 0; row < gHeight; ++row)
    {
      float* value = rowPtr;
      for (int col = 0; col < gWidth; ++col)
      {
        if (*value > maxValue)
          maxValue = *value;
        ++value;
      }
      rowPtr = rowPtr + gWidth;
    }
    // With no positive value, factor is 0 and every output byte is 0. Example: a maximum of 10.2
    // gives factor 25, so a value of 5.1 becomes 127 after truncation.
    double factor = maxValue > 0.0 ? 255.0 / maxValue : 0.0;
    float* source = grad;
    for (int row = 0; row < gHeight; ++row)
    {
      // Output rows follow the new image's own width and stride, while input rows lie gWidth
      // floats apart.
      byte* dest = (byte*) (*(int*) ((nint) image + 384) * row * *(int*) ((nint) image + 392) + *(int*) ((nint) image + 4));
      for (int col = 0; col < gWidth; ++col)
      {
        float value = *source;
        if (value > 0f)
          *dest = (byte) (uint) (value * factor);
        else
          *dest = 0;
        ++dest;
        ++source;
      }
    }
    return image;
  }

  internal static void InitCos40_8()
  {
    Module1.fo = (float) Math.Cos(0.6981311111111111);
  }

  internal static void InitCos3_8()
  {
    Module1.fi = Math.Cos(0.05235987715423107);
  }

  /// <summary>
  /// The first int of the map holds a buffer address, which is deleted when nonzero and then
  /// zeroed, so a second call finds 0 and deletes nothing.
  /// </summary>
  internal static unsafe void FreeEdgeMap(EdgeMap* map)
  {
    uint buffer = (uint) *(int*) map;
    if (buffer != 0U)
      Module1.delete((void*) buffer);
    *(int*) map = 0;
  }

  /// <summary>
  /// Returns the smallest difference between two undirected line angles in degrees: the least of
  /// |a-b|, |360-|a-b|| and |180-|a-b||. For inputs in 0..359 the result stays within 0..90; 350
  /// and 10 give 20, and 10 and 185 give 5.
  /// </summary>
  internal static int angDiff(int angA, int angB)
  {
    int diff = Math.Abs(angA - angB);
    int wrapDiff = Math.Abs(360 - diff);
    int halfDiff = Math.Abs(180 - diff);
    int smaller = diff >= wrapDiff ? wrapDiff : diff;
    return smaller >= halfDiff ? halfDiff : smaller;
  }

  /// <summary>
  /// Stores in ang the median, truncated to int, of the float at byte 8 of np consecutive 12-byte
  /// MPoint records starting at index si. np must be at least 1.
  /// </summary>
  internal static unsafe void UpdateAngle(MPoint* pts, int si, int np, int* ang)
  {
    int* values = (int*) Module1.@new((uint) ((uint) np <= 1073741823U ? np << 2 : -1));
    MPoint* point = (MPoint*) ((nint) pts + si * 12 + 8);
    for (int index = 0; index < np; ++index)
    {
      values[index] = (int) *(float*) point;
      point = (MPoint*) ((nint) point + 12);
    }
    // Shell sort with halving gaps, where the first gap equals np and is skipped. Swapping while
    // values[k] < values[k+gap] sorts in descending order, which leaves the median unchanged.
    for (int gap = np; gap > 0; gap /= 2)
    {
      if (gap < np)
      {
        for (int start = 0; start < np - gap; ++start)
        {
          for (int k = start; k >= 0; k -= gap)
          {
            int current = values[k];
            int other = values[k + gap];
            if (current >= other)
              break;
            values[k] = other;
            values[k + gap] = current;
          }
        }
      }
    }
    // Even counts average the two middle values with integer division: 40, 30, 20, 10 gives
    // (30+20)/2 = 25.
    if (np % 2 == 0)
      *ang = (values[np / 2 - 1] + values[np / 2]) / 2;
    else
      *ang = values[np / 2];
    Module1.delete((void*) values);
  }

  /// <summary>
  /// Returns the largest perpendicular distance from points p0..p1 to the straight line through
  /// points p0 and p1, skipping points whose x is negative. p0 and p1 must be distinct points,
  /// since the direction is divided by their distance.
  /// </summary>
  internal static unsafe float maxDeviationToLine(MPoint* pts, int p0, int p1)
  {
    MPoint* first = (MPoint*) ((nint) pts + p0 * 12);
    MPoint* last = (MPoint*) ((nint) pts + p1 * 12);
    int x0 = *(int*) first;
    float dx = *(int*) last - x0;
    int y0 = *(int*) ((nint) first + 4);
    float dy = *(int*) ((nint) last + 4) - y0;
    double dyd = dy;
    double dxd = dx;
    float length = (float) Math.Sqrt((float) (dxd * dxd + dyd * dyd));
    // (normalX, normalY) is the unit normal (dy, -dx)/length and offset places the line, so offset
    // - x*normalX - y*normalY is the signed distance. Example: line (0,0)-(10,0) has normal (0,-1)
    // and offset 0, and point (5,3) lies 3 away.
    float normalX = (float) ((double) dy / (double) length);
    float normalY = (float) ((double) -dx / (double) length);
    float offset = (float) (((double) (float) x0 * (double) dy - (double) (float) y0 * (double) dx) / length);
    float maxDeviation = 0.0f;
    if (p0 <= p1)
    {
      MPoint* point = first;
      int remaining = p1 - p0 + 1;
      do
      {
        int x = *(int*) point;
        if (x >= 0)
        {
          float deviation = (float) Math.Abs((double) (float) (offset - (double) (float) x * (double) normalX - (double) (float) *(int*) ((nint) point + 4) * (double) normalY));
          if (deviation > maxDeviation)
            maxDeviation = deviation;
        }
        point = (MPoint*) ((nint) point + 12);
        remaining = remaining - 1;
      }
      while (remaining > 0);
    }
    return maxDeviation;
  }

  /// <summary>
  /// Least-squares fit of points i0..i1, returned in normal form: rho is the line's distance from
  /// the origin and theta a normal angle in degrees.
  /// </summary>
  internal static unsafe void FitPointsToLine(
    MPoint* pts,
    int i0,
    int i1,
    float* rho,
    float* theta)
  {
    float sumX = 0.0f;
    float sumXX = 0.0f;
    float sumY = 0.0f;
    float sumYY = 0.0f;
    float sumXY = 0.0f;
    int count = 0;
    if (i0 <= i1)
    {
      MPoint* point = (MPoint*) (i0 * 12 + (nint) pts);
      int remaining = i1 - i0 + 1;
      count = remaining;
      do
      {
        int x = *(int*) point;
        int y = *(int*) ((nint) point + 4);
        sumX += (float) x;
        sumXX += (float) (x * x);
        sumY += (float) y;
        sumYY += (float) (y * y);
        sumXY += (float) (y * x);
        point = (MPoint*) ((nint) point + 12);
        remaining = remaining - 1;
      }
      while (remaining > 0);
    }
    float n = count;
    float denomX = (float) ((double) sumX * (double) sumX - (double) n * (double) sumXX);
    float denomY = (float) ((double) sumY * (double) sumY - (double) n * (double) sumYY);
    double numerator = (double) sumY * (double) sumX - (double) n * (double) sumXY;
    float angle;
    // denomX and denomY equal -n² times the x and y variances. Regressing on the coordinate with
    // the larger spread keeps the slope finite for near-vertical or near-horizontal point sets.
    if (Math.Abs(denomX) > Math.Abs(denomY))
    {
      float slope = (float) (numerator / denomX);
      float intercept = (float) (((double) sumXY * (double) sumX - (double) sumY * (double) sumXX) / denomX);
      *rho = (float) ((double) (float) Math.Abs((double) intercept) / (double) (float) Math.Sqrt((float) ((double) slope * slope + 1.0)));
      // The atan2 result is converted from radians to degrees and folded into 0..180, and the
      // intercept sign then picks which of the two opposite normals theta reports. Example: points
      // (0,5) and (10,5) give slope 0, intercept 5, rho 5, angle 180 and theta 90.
      angle = (float) ((float) Math.Atan2((float) numerator, denomX) * 57.295780181884766);
      *theta = angle;
      if (angle < 0f)
        *theta = angle + 180f;
      angle = *theta;
      if (intercept > 0f)
        *theta = angle < 90f ? angle + 90f : angle - 90f;
      else
        *theta = angle < 90f ? angle + 270f : angle + 90f;
    }
    else
    {
      float slope = (float) (numerator / denomY);
      float intercept = (float) (((double) sumXY * (double) sumY - (double) sumYY * (double) sumX) / denomY);
      *rho = (float) ((double) (float) Math.Abs((double) intercept) / (double) (float) Math.Sqrt((float) ((double) slope * slope + 1.0)));
      // The second branch, used when y varies more, gets the same effect by reflecting the angle
      // as 180 or 360 minus angle.
      angle = (float) ((float) Math.Atan2((float) numerator, denomY) * 57.295780181884766);
      *theta = angle;
      if (angle < 0f)
        *theta = angle + 180f;
      angle = *theta;
      if (intercept > 0f)
        *theta = angle < 90f ? (float) (360.0 - angle) : (float) (180.0 - angle);
      else
        *theta = angle < 90f ? (float) (180.0 - angle) : (float) (360.0 - angle);
    }
  }

  /// <summary>
  /// Among the nLines 32-byte LINE records, returns the index of the available one that best
  /// matches aline, or -1 if none qualifies. A candidate needs a nonzero avail byte, a different
  /// int at byte 28, a float at byte 4 within 20 of aline's, and an angle at byte 0 within 10 by
  /// angDiff.
  /// </summary>
  internal static unsafe int FindBestMatch(
    LINE* aline,
    int dir,
    LINE* lines,
    int nLines,
    sbyte* avail,
    int minLen,
    float maxGap)
  {
    float bestDist = 1000f;
    int bestIndex = -1;
    int index = 0;
    if (0 < nLines)
    {
      LINE* linePtr = lines;
      do
      {
        if (*(sbyte*) (index + (nint) avail) != 0 && *(int*) ((nint) linePtr + 4 + 24) != *(int*) ((nint) aline + 28) && !((float) Math.Abs((double) ((double) *(float*) ((nint) aline + 4) - (double) *(float*) ((nint) linePtr + 4))) > 20f) && Module1.angDiff((int) *(float*) aline, (int) *(float*) linePtr) <= 10)
        {
          // matchDist runs only for candidates that pass the cheap tests. Scores above 1.1 are
          // rejected, and the strict < keeps the earliest of equal scores.
          float dist = Module1.matchDist(linePtr, aline, dir, minLen, maxGap, 2.5f);
          if (!(dist > 1.1) && dist < bestDist)
          {
            bestDist = dist;
            bestIndex = index;
          }
        }
        index = index + 1;
        linePtr = (LINE*) ((nint) linePtr + 32);
      }
      while (index < nLines);
    }
    return bestIndex;
  }

  /// <summary>
  /// Fills the two float scores at bytes 16 and 20 of four 24-byte CORNER records from four 44-byte
  /// side records that start 8 bytes into qsd. Side i writes the score at byte 20 of corner i and
  /// the score at byte 16 of corner (i+1) mod 4.
  /// </summary>
  internal static unsafe void computeBaseCornerScores(QUAD_SIDE_DATA* qsd, CORNER* corners)
  {
    float* score = (float*) ((nint) corners + 20);
    int side = 0;
    QUAD_SIDE_DATA* sideData = (QUAD_SIDE_DATA*) ((nint) qsd + 8);
    do
    {
      // A side is skipped when its float at byte 24 is below 0.05, or when both of its corner
      // scores are already exactly 1.
      if (!(*(float*) ((nint) sideData + 24) < 0.05000000074505806))
      {
        int next = (side + 1) % 4;
        float* nextScore = (float*) ((nint) corners + next * 24 + 16);
        if (*score != 1f || *nextScore != 1f)
        {
          // The float just before the side record, divided by 36 and floored at 100, is the scale
          // distances are compared against; a value of 3600 gives area 100 and scale 10.
          float area = *(float*) ((nint) sideData - 4) / 36f;
          if (area < 100.0)
            area = 100f;
          float scale = (float) Math.Sqrt(area);
          float gap1 = *(float*) ((nint) sideData + 16);
          float penalty1;
          if (gap1 > 0f)
          {
            // The gap penalty is 5*sqrt(gap/area), capped at 0.5. With area 100, a gap of 0.25
            // costs 0.25, and a gap of 1 already reaches the cap.
            penalty1 = (float) Math.Sqrt(gap1 / area) * 5f;
            if (penalty1 > 0.5f)
              penalty1 = 0.5f;
          }
          else
            penalty1 = 0f;
          float gap2 = *(float*) ((nint) sideData + 20);
          float penalty2;
          if (gap2 > 0f)
          {
            penalty2 = (float) Math.Sqrt(gap2 / area) * 5f;
            if (penalty2 > 0.5f)
              penalty2 = 0.5f;
          }
          else
            penalty2 = 0f;
          // Four cases follow on the ints at bytes 28 and 32: only the first non-negative, only
          // the second, both negative, or both non-negative. In the last case, each corner simply
          // gets 1 minus the penalty selected by which int equals the side.
          int owner1 = *(int*) ((nint) sideData + 28);
          int owner2 = *(int*) ((nint) sideData + 32);
          float value;
          // Single-owner case: the corner named by the int gets 1 minus the penalty when its
          // distance exceeds area, else sqrt(dist/area) minus the penalty, floored at 0. The other
          // corner gets 1 - sqrt(dist/area), or 0 when its distance exceeds area.
          if (owner1 >= 0 && owner2 < 0)
          {
            float dist8 = *(float*) ((nint) sideData + 8);
            float dist12 = *(float*) ((nint) sideData + 12);
            if (owner1 == side)
            {
              if (dist8 > area)
                *score = (float) (1.0 - penalty1);
              else
              {
                value = (float) ((double) (float) Math.Sqrt(dist8 / area) - penalty1);
                *score = value;
                if (value < 0f)
                  *score = 0f;
              }
              *nextScore = dist12 > area ? 0f : (float) (1.0 - (float) Math.Sqrt(dist12 / area));
            }
            else
            {
              if (dist12 > area)
                *nextScore = (float) (1.0 - penalty1);
              else
              {
                value = (float) ((double) (float) Math.Sqrt(dist12 / area) - penalty1);
                *nextScore = value;
                if (value < 0f)
                  *nextScore = 0f;
              }
              *score = dist8 > area ? 0f : (float) (1.0 - (float) Math.Sqrt(dist8 / area));
            }
          }
          else if (owner2 >= 0 && owner1 < 0)
          {
            float dist0 = *(float*) sideData;
            float dist4 = *(float*) ((nint) sideData + 4);
            if (owner2 == side)
            {
              if (dist0 > area)
                *score = (float) (1.0 - penalty2);
              else
              {
                value = (float) ((double) (float) Math.Sqrt(dist0 / area) - penalty2);
                *score = value;
                if (value < 0f)
                  *score = 0f;
              }
              *nextScore = dist4 > area ? 0f : (float) (1.0 - (float) Math.Sqrt(dist4 / area));
            }
            else
            {
              if (dist4 > area)
                *nextScore = (float) (1.0 - penalty2);
              else
              {
                value = (float) ((double) (float) Math.Sqrt(dist4 / area) - penalty2);
                *nextScore = value;
                if (value < 0f)
                  *nextScore = 0f;
              }
              *score = dist0 > area ? 0f : (float) (1.0 - (float) Math.Sqrt(dist0 / area));
            }
          }
          else if (owner1 < 0 && owner2 < 0)
          {
            // Both ints negative: the smaller of the distances at 0 and 8 decides the ordering,
            // and a score is the difference of square roots over scale. With scale 10, distances
            // 25 and 81 give (9-5)/10 = 0.4.
            float dist0 = *(float*) sideData;
            float dist8 = *(float*) ((nint) sideData + 8);
            if (dist0 < dist8)
            {
              if (dist0 > area)
                *score = 0f;
              else if (dist8 > area)
                *score = (float) (1.0 - (float) Math.Sqrt(dist0 / area));
              else
                *score = (float) (((double) (float) Math.Sqrt(dist8) - (double) (float) Math.Sqrt(dist0)) / scale);
              float dist12 = *(float*) ((nint) sideData + 12);
              if (dist12 > area)
                *nextScore = 0f;
              else
              {
                float dist4 = *(float*) ((nint) sideData + 4);
                if (dist4 > area)
                  *nextScore = (float) (1.0 - (float) Math.Sqrt(dist12 / area));
                else
                  *nextScore = (float) (((double) (float) Math.Sqrt(dist4) - (double) (float) Math.Sqrt(dist12)) / scale);
              }
            }
            else
            {
              if (dist8 > area)
                *score = 0f;
              else if (dist0 > area)
                *score = (float) (1.0 - (float) Math.Sqrt(dist8 / area));
              else
                *score = (float) (((double) (float) Math.Sqrt(dist0) - (double) (float) Math.Sqrt(dist8)) / scale);
              float dist4 = *(float*) ((nint) sideData + 4);
              if (dist4 > area)
                *nextScore = 0f;
              else
              {
                float dist12 = *(float*) ((nint) sideData + 12);
                if (dist12 > area)
                  *nextScore = (float) (1.0 - (float) Math.Sqrt(dist4 / area));
                else
                  *nextScore = (float) (((double) (float) Math.Sqrt(dist12) - (double) (float) Math.Sqrt(dist4)) / scale);
              }
            }
          }
          else if (owner1 == side)
          {
            *score = (float) (1.0 - penalty1);
            *nextScore = (float) (1.0 - penalty2);
          }
          else
          {
            *score = (float) (1.0 - penalty2);
            *nextScore = (float) (1.0 - penalty1);
          }
        }
      }
      ++side;
      // Advances to the next 44-byte side record and to the score in the next 24-byte corner
      // record.
      sideData = (QUAD_SIDE_DATA*) ((nint) sideData + 44);
      score = (float*) ((nint) score + 24);
    }
    while (side < 4);
  }

  internal static void InitCos40_9()
  {
    Module1.gb = (float) Math.Cos(0.6981311111111111);
  }

  internal static void InitCos3_9()
  {
    Module1.fx = Math.Cos(0.05235987715423107);
  }

  internal static void InitCos40_10()
  {
    Module1.gl = (float) Math.Cos(0.6981311111111111);
  }

  internal static void InitCos3_10()
  {
    Module1.gg = Math.Cos(0.05235987715423107);
  }

  internal static void InitCos40_11()
  {
    Module1.gw = (float) Math.Cos(0.6981311111111111);
  }

  internal static void InitCos3_11()
  {
    Module1.gs = Math.Cos(0.05235987715423107);
  }

  /// <summary>
  /// Returns a new array of (msize+1)/2 floats holding the first half and the centre of a symmetric
  /// Gaussian. Callers mirror index j as msize-1-j for j past the middle and delete the array
  /// afterwards.
  /// </summary>
  internal static unsafe float* makeGaussian_1Dx1D(int msize, float sigma)
  {
    int halfCount = (msize + 1) / 2;
    int half = msize / 2;
    // Samples run from -half*step up to 0 with step 1/(half*sigma), so for msize above 1 the tail
    // sample is exp(-1/sigma²) relative to the centre.
    float step = (float) (1.0 / ((double) (float) half * (double) sigma));
    int bytes;
    if ((uint) halfCount <= 1073741823U)
      bytes = halfCount * 4;
    else
      bytes = -1;
    float* m_cache = (float*) Module1.@new((uint) bytes);
    int index1 = 0;
    if (0 < halfCount)
    {
      int offset = -half;
      do
      {
        float position = (float) ((double) offset * (double) step);
        *(float*) (index1 * 4 + (nint) m_cache) = (float) Math.Exp((float) ((double) -position * (double) position));
        index1 = index1 + 1;
        ++offset;
      }
      while (index1 < halfCount);
    }
    // total sums the outer product of the mirrored kernel with itself, which is the square of its
    // 1-D sum, so dividing by sqrt(total) makes the full mirrored kernel sum to 1. Example with
    // msize 5 and sigma 1: raw weights 0.3679, 0.7788 and 1 sum to 3.2934 when mirrored, leaving a
    // centre weight of 0.3036.
    float total = 0.0f;
    int row = 0;
    if (0 < msize)
    {
      int mirrorRow = msize - 1;
      do
      {
        int rowIndex = row <= half ? row : mirrorRow;
        int col = 0;
        float rowWeight = *(float*) (rowIndex * 4 + (nint) m_cache);
        int mirrorCol = msize - 1;
        do
        {
          int colIndex = col <= half ? col : mirrorCol;
          total = (float) ((double) (float) ((double) *(float*) (colIndex * 4 + (nint) m_cache) * (double) rowWeight) + (double) total);
          ++col;
          --mirrorCol;
        }
        while (col < msize);
        ++row;
        --mirrorRow;
      }
      while (row < msize);
    }
    float norm = (float) Math.Sqrt(total);
    int index2 = 0;
    if (0 < halfCount)
    {
      do
      {
        *(float*) (index2 * 4 + (nint) m_cache) = (float) ((double) *(float*) (index2 * 4 + (nint) m_cache) / (double) norm);
        index2 = index2 + 1;
      }
      while (index2 < halfCount);
    }
    return m_cache;
  }

  /// <summary>
  /// Returns a new gray image holding a separable Gaussian blur of source, or null when the kernel
  /// or the row buffer is null.
  /// </summary>
  internal static unsafe Image* GaussianBlurGrayCopy(GRAYImage* source, int msize, float sigma)
  {
    GRAYImage* memory = (GRAYImage*) Module1.@new(404U);
    GRAYImage* image;
    bool constructed = false;
    try
    {
      if (memory != null)
        image = Module1.pn(memory, *(int*) ((nint) source + 384), *(int*) ((nint) source + 388), *(float*) ((nint) source + 396), *(float*) ((nint) source + 400), null);
      else
        image = null;
      constructed = true;
    }
    finally
    {
      if (!constructed)
        Module1.delete((void*) memory);
    }
    // An even msize grows by one so the kernel has a centre: 4 becomes 5, with half 2.
    if (msize % 2 == 0)
      ++msize;
    int half = (msize - 1) / 2;
    float* m_cache = Module1.makeGaussian_1Dx1D(msize, sigma);
    // The ring buffer holds msize horizontally filtered rows of width floats each; input row r
    // goes to slot r mod msize.
    uint count = (uint) (*(int*) ((nint) source + 384) * msize);
    float* buffer = (float*) Module1.@new(count <= 1073741823U ? count << 2 : uint.MaxValue);
    if (m_cache == null || buffer == null)
      return null;
    int outRow = 0;
    int inRow = 0;
    int height = *(int*) ((nint) source + 388);
    if (0 < height)
    {
      do
      {
        if (inRow < height)
        {
          int width = *(int*) ((nint) source + 384);
          Module1.Gaussian1dRow((byte*) (*(int*) ((nint) source + 392) * width * inRow + *(int*) ((nint) source + 4)), width, 1, m_cache, msize, (float*) ((nint) buffer + inRow % msize * width * 4));
          ++inRow;
        }
        // Output row k is written once rows 0..k+half have been filtered, so with msize 5 the
        // first output appears after the third input row. After the input runs out, the loop keeps
        // emitting until every output row is done.
        if (inRow > half)
        {
          height = *(int*) ((nint) source + 388);
          if (outRow < height)
          {
            Module1.Gaussian1dCol(buffer, *(int*) ((nint) source + 384), 1, m_cache, msize, outRow, height, (byte*) (*(int*) ((nint) image + 392) * *(int*) ((nint) image + 384) * outRow + *(int*) ((nint) image + 4)));
            ++outRow;
          }
        }
        height = *(int*) ((nint) source + 388);
      }
      while (outRow < height);
    }
    Module1.delete((void*) buffer);
    Module1.delete((void*) m_cache);
    return (Image*) image;
  }

  /// <summary>
  /// In-place version of the gray blur. Output row k can overwrite input row k because that row was
  /// filtered into the ring before any output reaches it, and later iterations read only higher
  /// input rows.
  /// </summary>
  internal static unsafe int GaussianBlurGrayInPlace(GRAYImage* image, int msize, float sigma)
  {
    if (msize % 2 == 0)
      ++msize;
    int half = (msize - 1) / 2;
    float* m_cache = Module1.makeGaussian_1Dx1D(msize, sigma);
    uint count = (uint) (*(int*) ((nint) image + 384) * msize);
    float* buffer = (float*) Module1.@new(count <= 1073741823U ? count << 2 : uint.MaxValue);
    if (m_cache == null || buffer == null)
      return 0;
    int outRow = 0;
    int inRow = 0;
    int height = *(int*) ((nint) image + 388);
    if (0 < height)
    {
      do
      {
        if (inRow < height)
        {
          int width = *(int*) ((nint) image + 384);
          Module1.Gaussian1dRow((byte*) (*(int*) ((nint) image + 392) * width * inRow + *(int*) ((nint) image + 4)), width, 1, m_cache, msize, (float*) ((nint) buffer + inRow % msize * width * 4));
          ++inRow;
        }
        if (inRow > half)
        {
          height = *(int*) ((nint) image + 388);
          if (outRow < height)
          {
            int width = *(int*) ((nint) image + 384);
            Module1.Gaussian1dCol(buffer, width, 1, m_cache, msize, outRow, height, (byte*) (*(int*) ((nint) image + 392) * width * outRow + *(int*) ((nint) image + 4)));
            ++outRow;
          }
        }
        height = *(int*) ((nint) image + 388);
      }
      while (outRow < height);
    }
    Module1.delete((void*) buffer);
    Module1.delete((void*) m_cache);
    return 1;
  }

  /// <summary>
  /// RGB copy using the same ring scheme with three floats per pixel, so each ring slot is width*12
  /// bytes.
  /// </summary>
  internal static unsafe Image* GaussianBlurRgbCopy(RGBImage* source, int msize, float sigma)
  {
    RGBImage* memory = (RGBImage*) Module1.@new(404U);
    RGBImage* image;
    bool constructed = false;
    try
    {
      if (memory != null)
        image = Module1.qn(memory, *(int*) ((nint) source + 384), *(int*) ((nint) source + 388), *(float*) ((nint) source + 396), *(float*) ((nint) source + 400), null);
      else
        image = null;
      constructed = true;
    }
    finally
    {
      if (!constructed)
        Module1.delete((void*) memory);
    }
    if (msize % 2 == 0)
      ++msize;
    int half = (msize - 1) / 2;
    float* m_cache = Module1.makeGaussian_1Dx1D(msize, sigma);
    uint count = (uint) (*(int*) ((nint) source + 384) * msize * 3);
    float* buffer = (float*) Module1.@new(count <= 1073741823U ? count << 2 : uint.MaxValue);
    if (m_cache == null || buffer == null)
      return null;
    int outRow = 0;
    int inRow = 0;
    int height = *(int*) ((nint) source + 388);
    if (0 < height)
    {
      do
      {
        if (inRow < height)
        {
          int width = *(int*) ((nint) source + 384);
          Module1.Gaussian1dRow((byte*) (*(int*) ((nint) source + 392) * width * inRow + *(int*) ((nint) source + 4)), width, 3, m_cache, msize, (float*) ((nint) buffer + inRow % msize * width * 12));
          ++inRow;
        }
        if (inRow > half)
        {
          height = *(int*) ((nint) source + 388);
          if (outRow < height)
          {
            Module1.Gaussian1dCol(buffer, *(int*) ((nint) source + 384), 3, m_cache, msize, outRow, height, (byte*) (*(int*) ((nint) image + 392) * *(int*) ((nint) image + 384) * outRow + *(int*) ((nint) image + 4)));
            ++outRow;
          }
        }
        height = *(int*) ((nint) source + 388);
      }
      while (outRow < height);
    }
    Module1.delete((void*) buffer);
    Module1.delete((void*) m_cache);
    return (Image*) image;
  }

  /// <summary>
  /// RGB in-place version; overwriting rows works for the same reason as in the gray in-place blur.
  /// </summary>
  internal static unsafe int GaussianBlurRgbInPlace(RGBImage* image, int msize, float sigma)
  {
    if (msize % 2 == 0)
      ++msize;
    int half = (msize - 1) / 2;
    float* m_cache = Module1.makeGaussian_1Dx1D(msize, sigma);
    uint count = (uint) (*(int*) ((nint) image + 384) * msize * 3);
    float* buffer = (float*) Module1.@new(count <= 1073741823U ? count << 2 : uint.MaxValue);
    if (m_cache == null || buffer == null)
      return 0;
    int outRow = 0;
    int inRow = 0;
    int height = *(int*) ((nint) image + 388);
    if (0 < height)
    {
      do
      {
        if (inRow < height)
        {
          int width = *(int*) ((nint) image + 384);
          Module1.Gaussian1dRow((byte*) (*(int*) ((nint) image + 392) * width * inRow + *(int*) ((nint) image + 4)), width, 3, m_cache, msize, (float*) ((nint) buffer + inRow % msize * width * 12));
          ++inRow;
        }
        if (inRow > half)
        {
          height = *(int*) ((nint) image + 388);
          if (outRow < height)
          {
            int width = *(int*) ((nint) image + 384);
            Module1.Gaussian1dCol(buffer, width, 3, m_cache, msize, outRow, height, (byte*) (*(int*) ((nint) image + 392) * width * outRow + *(int*) ((nint) image + 4)));
            ++outRow;
          }
        }
        height = *(int*) ((nint) image + 388);
      }
      while (outRow < height);
    }
    Module1.delete((void*) buffer);
    Module1.delete((void*) m_cache);
    return 1;
  }

  internal static void InitCos40_12()
  {
    Module1.hq = (float) Math.Cos(0.6981311111111111);
  }

  internal static void InitCos3_12()
  {
    Module1.hk = Math.Cos(0.05235987715423107);
  }

  /// <summary>
  /// Casts image to the Image layout and returns whatever mo gives for it and lines.
  /// </summary>
  internal static unsafe Image* LineImageFromGray(GRAYImage* image, LINE* lines)
  {
    return Module1.mo((Image*) image, lines);
  }

  /// <summary>
  /// Casts image to the Image layout and passes it to px.
  /// </summary>
  internal static unsafe void ProcessGrayImage(GRAYImage* image)
  {
    Module1.px((Image*) image);
  }

  internal static void InitCos40_13()
  {
    Module1.ih = (float) Math.Cos(0.6981311111111111);
  }

  internal static void InitCos3_13()
  {
    Module1.ib = Math.Cos(0.05235987715423107);
  }

  internal static void InitCos40_14()
  {
    Module1.iu = (float) Math.Cos(0.6981311111111111);
  }

  internal static void InitCos3_14()
  {
    Module1.io = Math.Cos(0.05235987715423107);
  }

  /// <summary>
  /// Zeroes the three ints of the chain (the head at byte 0, then bytes 4 and 8) and returns the
  /// same pointer.
  /// </summary>
  internal static unsafe LineChain* InitLineChain(LineChain* chain)
  {
    *(int*) ((nint) chain + 4) = 0;
    *(int*) chain = 0;
    *(int*) ((nint) chain + 8) = 0;
    return chain;
  }

  /// <summary>
  /// Walks the nodes from the head at byte 0 through the link at byte 4 of each node, deleting the
  /// node's buffer at byte 8 and then the node itself. The chain's own fields keep their old
  /// values, so InitLineChain must run again before the chain is reused.
  /// </summary>
  internal static unsafe void FreeLineChain(LineChain* chain)
  {
    LineChain.LineChainNode* node = (LineChain.LineChainNode*) *(int*) chain;
    if (node != null)
    {
      do
      {
        LineChain.LineChainNode* current = node;
        node = (LineChain.LineChainNode*) *(int*) ((nint) node + 4);
        Module1.delete((void*) *(int*) ((nint) current + 8));
        Module1.delete((void*) current);
      }
      while (node != null);
    }
  }

  internal static void InitCos40_15()
  {
    Module1.jd = (float) Math.Cos(0.6981311111111111);
  }

  internal static void InitCos3_15()
  {
    Module1.iz = Math.Cos(0.05235987715423107);
  }

  /// <summary>
  /// Copies the four corners of the native QUADRILATERAL into a new Quadrilateral, or returns null
  /// for a null pointer. Corners sit 24 bytes apart as upper-left, upper-right, lower-right,
  /// lower-left, each with y at offset 0 and x at offset 4. The casts truncate toward zero, so 12.9
  /// becomes 12 and -0.5 becomes 0.
  /// </summary>
  internal static unsafe Quadrilateral ConvertQUADRILATERALToQuadrilateral(QUADRILATERAL* pQuad)
  {
    Quadrilateral quadrilateral = null;
    if (pQuad != null)
    {
      quadrilateral = new Quadrilateral();
      quadrilateral.UpperLeftCorner.x = (int) *(float*) ((nint) pQuad + 4);
      quadrilateral.UpperLeftCorner.y = (int) *(float*) pQuad;
      quadrilateral.UpperRightCorner.x = (int) *(float*) ((nint) pQuad + 28);
      quadrilateral.UpperRightCorner.y = (int) *(float*) ((nint) pQuad + 24);
      quadrilateral.LowerRightCorner.x = (int) *(float*) ((nint) pQuad + 52);
      quadrilateral.LowerRightCorner.y = (int) *(float*) ((nint) pQuad + 48);
      quadrilateral.LowerLeftCorner.x = (int) *(float*) ((nint) pQuad + 76);
      quadrilateral.LowerLeftCorner.y = (int) *(float*) ((nint) pQuad + 72);
    }
    return quadrilateral;
  }

  /// <summary>
  /// Reverse of the conversion above. It does nothing when either argument is null and leaves the
  /// other bytes of each 24-byte corner untouched.
  /// </summary>
  internal static unsafe void UpdateQUADRILATERAL(
    QUADRILATERAL* pQuad,
    Quadrilateral quadrilateral)
  {
    if (pQuad == null || quadrilateral == null)
      return;
    *(float*) ((nint) pQuad + 4) = quadrilateral.UpperLeftCorner.x;
    *(float*) pQuad = quadrilateral.UpperLeftCorner.y;
    *(float*) ((nint) pQuad + 28) = quadrilateral.UpperRightCorner.x;
    *(float*) ((nint) pQuad + 24) = quadrilateral.UpperRightCorner.y;
    *(float*) ((nint) pQuad + 52) = quadrilateral.LowerRightCorner.x;
    *(float*) ((nint) pQuad + 48) = quadrilateral.LowerRightCorner.y;
    *(float*) ((nint) pQuad + 76) = quadrilateral.LowerLeftCorner.x;
    *(float*) ((nint) pQuad + 72) = quadrilateral.LowerLeftCorner.y;
  }

  internal static void InitCos40_16()
  {
    Module1.jv = (float) Math.Cos(0.6981311111111111);
  }

  internal static void InitCos3_16()
  {
    Module1.jo = Math.Cos(0.05235987715423107);
  }

  internal static unsafe Image* LineImageFromRgb(RGBImage* image, LINE* lines)
  {
    return Module1.mo((Image*) image, lines);
  }

  /// <summary>
  /// Paints each of nLines 32-byte LINE records as a band 3 pixels thick with bytes 255, 0, 0. A
  /// record holds an angle in degrees at byte 0, rho at 4, and end values at 12/20 and 16/24;
  /// painted pixels satisfy row*cos + col*sin = rho.
  /// </summary>
  internal static unsafe void DrawLinesRed(RGBImage* image, LINE* lines, int nLines)
  {
    if (lines == null || nLines < 1)
      return;
    LINE* linePtr = (LINE*) ((nint) lines + 20);
    int remaining = nLines;
    do
    {
      float angle = *(float*) ((nint) linePtr - 20) * 0.017453292f;
      double cos = (double) (float) Math.Cos(angle);
      double sin = (double) (float) Math.Sin(angle);
      double rho = *(float*) ((nint) linePtr - 16);
      // The solved coordinate is divided by the larger of |sin| and |cos|, which avoids dividing
      // by a value near zero. When |sin| is larger, the loop walks rows bounded by the 12/20 pair.
      if (Math.Abs(cos) < Math.Abs(sin))
      {
        float end1 = *(float*) ((nint) linePtr - 8);
        float end2 = *(float*) linePtr;
        int start;
        int end;
        if (end1 < end2)
        {
          start = (int) end1;
          end = (int) end2;
        }
        else
        {
          start = (int) end2;
          end = (int) end1;
        }
        for (int row = start; row <= end; ++row)
        {
          if (row >= 0 && row < *(int*) ((nint) image + 388))
          {
            int col = (int) ((rho - row * cos) / sin);
            if (col >= 0 && col < *(int*) ((nint) image + 384))
            {
              // The three columns col-1..col+1 are checked one by one, so a line at the image edge
              // still paints the part that is in range.
              int offset = (col - 1) * 3;
              for (int c = col - 1; c <= col + 1; ++c)
              {
                if (c >= 0)
                {
                  int width = *(int*) ((nint) image + 384);
                  if (c < width)
                  {
                    byte* pixel = (byte*) (*(int*) ((nint) image + 392) * width * row + *(int*) ((nint) image + 4) + offset);
                    pixel[0] = byte.MaxValue;
                    pixel[1] = 0;
                    pixel[2] = 0;
                  }
                }
                offset += 3;
              }
            }
          }
        }
      }
      else
      {
        float end1 = *(float*) ((nint) linePtr - 4);
        float end2 = *(float*) ((nint) linePtr + 4);
        int start;
        int end;
        if (end1 < end2)
        {
          start = (int) end1;
          end = (int) end2;
        }
        else
        {
          start = (int) end2;
          end = (int) end1;
        }
        // offset tracks col*3 from the start value even for columns skipped as out of range, so it
        // stays aligned once the loop enters the image.
        int offset = start * 3;
        for (int col = start; col <= end; ++col)
        {
          if (col >= 0 && col < *(int*) ((nint) image + 384))
          {
            int row = (int) ((rho - col * sin) / cos);
            if (row >= 0 && row < *(int*) ((nint) image + 388))
            {
              for (int r = row - 1; r <= row + 1; ++r)
              {
                if (r >= 0 && r < *(int*) ((nint) image + 388))
                {
                  byte* pixel = (byte*) (*(int*) ((nint) image + 392) * *(int*) ((nint) image + 384) * r + *(int*) ((nint) image + 4) + offset);
                  pixel[0] = byte.MaxValue;
                  pixel[1] = 0;
                  pixel[2] = 0;
                }
              }
            }
          }
          offset += 3;
        }
      }
      linePtr = (LINE*) ((nint) linePtr + 32);
      --remaining;
    }
    while (remaining > 0);
  }

  /// <summary>
  /// Draws from p1 to p2, 3 pixels thick, in colour rgb; the float at byte 0 of a DPoint is used as
  /// the row and the float at byte 4 as the column.
  /// </summary>
  internal static unsafe void DrawLineSegment(RGBImage* image, DPoint* p1, DPoint* p2, byte* rgb)
  {
    float a2 = *(float*) p2;
    float a1 = *(float*) p1;
    float deltaA = (float) ((double) a2 - (double) a1);
    float b2 = *(float*) ((nint) p2 + 4);
    float b1 = *(float*) ((nint) p1 + 4);
    float deltaB = (float) ((double) b2 - (double) b1);
    // The coordinate with the larger change is stepped one pixel at a time, and the other is
    // computed and rounded. Example: p1 (0,0) and p2 (10,5) step rows 0..10; row 3 gives column
    // 1.5+0.5 = 2, painting columns 1-3.
    if (Math.Abs(deltaA) > Math.Abs(deltaB))
    {
      double slope = (double) deltaB / (double) deltaA;
      float step = (float) slope;
      float intercept = (float) (b1 - a1 * slope);
      int start;
      int end;
      if (a1 < a2)
      {
        start = (int) a1;
        end = (int) a2;
      }
      else
      {
        start = (int) a2;
        end = (int) a1;
      }
      for (int row = start; row <= end; ++row)
      {
        if (row >= 0 && row < *(int*) ((nint) image + 388))
        {
          int col = (int) ((double) (float) row * (double) step + intercept + 0.5);
          if (col >= 0 && col < *(int*) ((nint) image + 384))
          {
            int offset = (col - 1) * 3;
            for (int c = col - 1; c <= col + 1; ++c)
            {
              if (c >= 0)
              {
                int width = *(int*) ((nint) image + 384);
                if (c < width)
                {
                  byte* pixel = (byte*) (*(int*) ((nint) image + 392) * width * row + *(int*) ((nint) image + 4) + offset);
                  pixel[0] = rgb[0];
                  pixel[1] = rgb[1];
                  pixel[2] = rgb[2];
                }
              }
              offset += 3;
            }
          }
        }
      }
    }
    else
    {
      // Column-stepping branch for steeper segments, painting rows row-1..row+1 for each column.
      double slope = (double) deltaA / (double) deltaB;
      float step = (float) slope;
      float intercept = (float) (a1 - b1 * slope);
      int start;
      int end;
      if (b1 < b2)
      {
        start = (int) b1;
        end = (int) b2;
      }
      else
      {
        start = (int) b2;
        end = (int) b1;
      }
      int offset = start * 3;
      for (int col = start; col <= end; ++col)
      {
        if (col >= 0 && col < *(int*) ((nint) image + 384))
        {
          int row = (int) ((double) (float) col * (double) step + intercept + 0.5);
          if (row >= 0 && row < *(int*) ((nint) image + 388))
          {
            for (int r = row - 1; r <= row + 1; ++r)
            {
              if (r >= 0 && r < *(int*) ((nint) image + 388))
              {
                byte* pixel = (byte*) (*(int*) ((nint) image + 392) * r * *(int*) ((nint) image + 384) + *(int*) ((nint) image + 4) + offset);
                pixel[0] = rgb[0];
                pixel[1] = rgb[1];
                pixel[2] = rgb[2];
              }
            }
          }
        }
        offset += 3;
      }
    }
  }

  internal static void InitCos40_17()
  {
    Module1.kf = (float) Math.Cos(0.6981311111111111);
  }

  internal static void InitCos3_17()
  {
    Module1.kb = Math.Cos(0.05235987715423107);
  }

  /// <summary>
  /// Returns a new RGB image scaled by scale. Each side becomes round(side*scale), the floats at
  /// 396 and 400 are multiplied by scale, and the block at byte 8 is passed to qn.
  /// </summary>
  internal static unsafe RGBImage* ResizeBilinearRgb(RGBImage* @in, double scale)
  {
    int srcWidth = *(int*) ((nint) @in + 384);
    int srcHeight = *(int*) ((nint) @in + 388);
    int channels = *(int*) ((nint) @in + 392);
    RGBImage* memory = (RGBImage*) Module1.@new(404U);
    RGBImage* outImage;
    bool constructed = false;
    try
    {
      if (memory != null)
        outImage = Module1.qn(memory, (int) (srcWidth * scale + 0.5), (int) (srcHeight * scale + 0.5), (float) (*(float*) ((nint) @in + 396) * scale), (float) (*(float*) ((nint) @in + 400) * scale), (sbyte*) ((nint) @in + 8));
      else
        outImage = null;
      constructed = true;
    }
    finally
    {
      if (!constructed)
        Module1.delete((void*) memory);
    }
    double invScale = 1.0 / scale;
    for (int row = 0; row < *(int*) ((nint) outImage + 388); ++row)
    {
      int outWidth = *(int*) ((nint) outImage + 384);
      byte* dest = (byte*) (outWidth * *(int*) ((nint) outImage + 392) * row + *(int*) ((nint) outImage + 4));
      // Output pixel (row, col) samples source point (row/scale, col/scale) with no half-pixel
      // shift, so scale 0.5 maps output column 3 exactly onto source column 6.
      double srcY = row * invScale;
      int y0 = (int) srcY;
      double fy = srcY - y0;
      for (int col = 0; col < *(int*) ((nint) outImage + 384); ++col)
      {
        double srcX = col * invScale;
        int x0 = (int) srcX;
        // Uses the same interior test and blend as BilinearSample; outside the interior, the
        // nearest clamped pixel is copied.
        if (y0 >= 1 && y0 + 1 < srcHeight && x0 >= 1 && x0 + 1 < srcWidth)
        {
          double fx = srcX - x0;
          // channels comes from the source, yet the output pointer also advances by it, so both
          // images are taken to share bytes per pixel.
          int stride = *(int*) ((nint) @in + 392) * *(int*) ((nint) @in + 384);
          int offset = x0 * channels;
          int data = *(int*) ((nint) @in + 4);
          byte* top = (byte*) (stride * y0 + data + offset);
          byte* bottom = (byte*) (stride * (y0 + 1) + data + offset);
          double wy = 1.0 - fy;
          double wx = 1.0 - fx;
          for (int k = 0; k < channels; ++k)
          {
            double value = (top[channels] * fx + top[0] * wx) * wy + (bottom[channels] * fx + bottom[0] * wx) * fy + 0.5;
            if (value < 0.0)
              value = 0.0;
            else if (value > 255.0)
              value = 255.0;
            *dest++ = (byte) (uint) value;
            ++top;
            ++bottom;
          }
        }
        else
        {
          int y = y0 >= 1 ? y0 : 0;
          if (y >= srcHeight)
            y = srcHeight - 1;
          int x = x0 >= 1 ? x0 : 0;
          if (x >= srcWidth)
            x = srcWidth - 1;
          byte* source = (byte*) (*(int*) ((nint) @in + 392) * y * *(int*) ((nint) @in + 384) + x * channels + *(int*) ((nint) @in + 4));
          for (int k = 0; k < channels; ++k)
            *dest++ = *source++;
        }
      }
    }
    return outImage;
  }

  /// <summary>
  /// Box-filter resize: each output pixel is the mean of a boxWidth by boxHeight block of source
  /// pixels, with box origins advanced in 16.16 fixed point.
  /// </summary>
  internal static unsafe RGBImage* ResizeBoxRgb(RGBImage* @in, double scale)
  {
    int srcWidth = *(int*) ((nint) @in + 384);
    int srcHeight = *(int*) ((nint) @in + 388);
    int channels = *(int*) ((nint) @in + 392);
    RGBImage* memory = (RGBImage*) Module1.@new(404U);
    RGBImage* outImage;
    bool constructed = false;
    try
    {
      if (memory != null)
        outImage = Module1.qn(memory, (int) (srcWidth * scale + 0.5), (int) (srcHeight * scale + 0.5), (float) (*(float*) ((nint) @in + 396) * scale), (float) (*(float*) ((nint) @in + 400) * scale), (sbyte*) ((nint) @in + 8));
      else
        outImage = null;
      constructed = true;
    }
    finally
    {
      if (!constructed)
        Module1.delete((void*) memory);
    }
    uint outWidth = (uint) *(int*) ((nint) outImage + 384);
    uint outHeight = (uint) *(int*) ((nint) outImage + 388);
    // Box sides are round(src/out) in integer arithmetic: width 1000 at scale 0.25 gives out 250
    // and box (125+1000)/250 = 4. The box is at least 1 only while the output is at most about
    // twice the source.
    uint boxHeight = (uint) ((int) (outHeight >> 1) + srcHeight) / outHeight;
    uint boxWidth = (uint) ((int) (outWidth >> 1) + srcWidth) / outWidth;
    int srcStride = *(int*) ((nint) @in + 392) * *(int*) ((nint) @in + 384);
    uint boxBytes = boxWidth * (uint) channels;
    // norm is 2^24 divided by the box area, so (sum*norm) >> 24 is the mean. With at most 255 per
    // pixel the product stays at or below 255*2^24, which fits in 32 bits.
    uint norm = 16777216U / (boxWidth * boxHeight);
    // The steps spread box origins so the last box starts near src - box: (996*65536+65535)/249 =
    // 262407, and column 249 starts at source column 996, covering 996-999. The divisor out-1
    // requires each output side to be at least 2.
    uint stepY = (uint) ((srcHeight - (int) boxHeight) * 65536 + 65535) / (outHeight - 1U);
    uint stepX = (uint) ((srcWidth - (int) boxWidth) * 65536 + 65535) / (outWidth - 1U);
    uint srcY = 0U;
    if (channels == 3)
    {
      for (uint row = 0U; row < outHeight; ++row)
      {
        byte* srcRow = (byte*) ((int) (srcY >> 16) * *(int*) ((nint) @in + 392) * *(int*) ((nint) @in + 384) + *(int*) ((nint) @in + 4));
        byte* dest = (byte*) (*(int*) ((nint) outImage + 392) * *(int*) ((nint) outImage + 384) * (int) row + *(int*) ((nint) outImage + 4));
        uint srcX = 0U;
        for (uint col = 0U; col < outWidth; ++col)
        {
          uint sumR = 0U;
          uint sumG = 0U;
          uint sumB = 0U;
          // line starts one byte in, so pixel[-1], pixel[0] and pixel[1] are the three channels of
          // a pixel; the loop count (boxBytes-1)/3+1 equals boxWidth.
          byte* line = srcRow + (int) ((srcX >> 16) * 3U) + 1;
          for (uint boxRow = 0U; boxRow < boxHeight; ++boxRow)
          {
            if (0U < boxBytes)
            {
              byte* pixel = line;
              for (uint k = (boxBytes - 1U) / 3U + 1U; k > 0U; --k)
              {
                sumR += pixel[-1];
                sumG += pixel[0];
                sumB += pixel[1];
                pixel += 3;
              }
            }
            line += srcStride;
          }
          *dest++ = (byte) ((uint) ((int) (sumR * norm) + 12) >> 24);
          *dest++ = (byte) ((uint) ((int) (sumG * norm) + 12) >> 24);
          *dest++ = (byte) ((uint) ((int) (sumB * norm) + 12) >> 24);
          // Example of the write step above: 16 pixels of 200 give sum 3200, times norm 1048576 =
          // 3355443200, and (that + 12) >> 24 = 200.
          srcX += stepX;
        }
        srcY += stepY;
      }
    }
    else
    {
      for (uint row = 0U; row < outHeight; ++row)
      {
        byte* srcRow = (byte*) ((int) (srcY >> 16) * *(int*) ((nint) @in + 392) * *(int*) ((nint) @in + 384) + *(int*) ((nint) @in + 4));
        byte* dest = (byte*) (*(int*) ((nint) outImage + 392) * *(int*) ((nint) outImage + 384) * (int) row + *(int*) ((nint) outImage + 4));
        uint srcX = 0U;
        for (uint col = 0U; col < outWidth; ++col)
        {
          // General branch: each channel is summed separately, stepping channels bytes per source
          // pixel.
          byte* boxStart = srcRow + (int) (srcX >> 16) * channels;
          for (int channel = 0; channel < channels; ++channel)
          {
            byte* line = boxStart + channel;
            uint sum = 0U;
            for (uint boxRow = 0U; boxRow < boxHeight; ++boxRow)
            {
              for (uint offset = 0U; offset < boxBytes; offset += (uint) channels)
                sum += line[(int) offset];
              line += srcStride;
            }
            *dest++ = (byte) ((uint) ((int) (sum * norm) + 12) >> 24);
          }
          srcX += stepX;
        }
        srcY += stepY;
      }
    }
    return outImage;
  }

  /// <summary>
  /// Gray counterpart of ResizeBilinearRgb with the same sampling and clamping, passing the block
  /// to pn instead of qn.
  /// </summary>
  internal static unsafe GRAYImage* ResizeBilinearGray(GRAYImage* @in, double scale)
  {
    int srcWidth = *(int*) ((nint) @in + 384);
    int srcHeight = *(int*) ((nint) @in + 388);
    int channels = *(int*) ((nint) @in + 392);
    GRAYImage* memory = (GRAYImage*) Module1.@new(404U);
    GRAYImage* outImage;
    bool constructed = false;
    try
    {
      if (memory != null)
        outImage = Module1.pn(memory, (int) (srcWidth * scale + 0.5), (int) (srcHeight * scale + 0.5), (float) (*(float*) ((nint) @in + 396) * scale), (float) (*(float*) ((nint) @in + 400) * scale), (sbyte*) ((nint) @in + 8));
      else
        outImage = null;
      constructed = true;
    }
    finally
    {
      if (!constructed)
        Module1.delete((void*) memory);
    }
    double invScale = 1.0 / scale;
    for (int row = 0; row < *(int*) ((nint) outImage + 388); ++row)
    {
      int outWidth = *(int*) ((nint) outImage + 384);
      byte* dest = (byte*) (outWidth * *(int*) ((nint) outImage + 392) * row + *(int*) ((nint) outImage + 4));
      double srcY = row * invScale;
      int y0 = (int) srcY;
      double fy = srcY - y0;
      for (int col = 0; col < *(int*) ((nint) outImage + 384); ++col)
      {
        double srcX = col * invScale;
        int x0 = (int) srcX;
        if (y0 >= 1 && y0 + 1 < srcHeight && x0 >= 1 && x0 + 1 < srcWidth)
        {
          double fx = srcX - x0;
          int stride = *(int*) ((nint) @in + 392) * *(int*) ((nint) @in + 384);
          int offset = x0 * channels;
          int data = *(int*) ((nint) @in + 4);
          byte* top = (byte*) (stride * y0 + data + offset);
          byte* bottom = (byte*) (stride * (y0 + 1) + data + offset);
          double wy = 1.0 - fy;
          double wx = 1.0 - fx;
          for (int k = 0; k < channels; ++k)
          {
            double value = (top[channels] * fx + top[0] * wx) * wy + (bottom[channels] * fx + bottom[0] * wx) * fy + 0.5;
            if (value < 0.0)
              value = 0.0;
            else if (value > 255.0)
              value = 255.0;
            *dest++ = (byte) (uint) value;
            ++top;
            ++bottom;
          }
        }
        else
        {
          int y = y0 >= 1 ? y0 : 0;
          if (y >= srcHeight)
            y = srcHeight - 1;
          int x = x0 >= 1 ? x0 : 0;
          if (x >= srcWidth)
            x = srcWidth - 1;
          byte* source = (byte*) (*(int*) ((nint) @in + 392) * y * *(int*) ((nint) @in + 384) + x * channels + *(int*) ((nint) @in + 4));
          for (int k = 0; k < channels; ++k)
            *dest++ = *source++;
        }
      }
    }
    return outImage;
  }

  /// <summary>
  /// Gray counterpart of ResizeBoxRgb with identical box, norm and step arithmetic; a source with 3
  /// bytes per pixel still takes the three-sum path.
  /// </summary>
  internal static unsafe GRAYImage* ResizeBoxGray(GRAYImage* @in, double scale)
  {
    int srcWidth = *(int*) ((nint) @in + 384);
    int srcHeight = *(int*) ((nint) @in + 388);
    int channels = *(int*) ((nint) @in + 392);
    GRAYImage* memory = (GRAYImage*) Module1.@new(404U);
    GRAYImage* outImage;
    bool constructed = false;
    try
    {
      if (memory != null)
        outImage = Module1.pn(memory, (int) (srcWidth * scale + 0.5), (int) (srcHeight * scale + 0.5), (float) (*(float*) ((nint) @in + 396) * scale), (float) (*(float*) ((nint) @in + 400) * scale), (sbyte*) ((nint) @in + 8));
      else
        outImage = null;
      constructed = true;
    }
    finally
    {
      if (!constructed)
        Module1.delete((void*) memory);
    }
    uint outWidth = (uint) *(int*) ((nint) outImage + 384);
    uint outHeight = (uint) *(int*) ((nint) outImage + 388);
    uint boxHeight = (uint) ((int) (outHeight >> 1) + srcHeight) / outHeight;
    uint boxWidth = (uint) ((int) (outWidth >> 1) + srcWidth) / outWidth;
    int srcStride = *(int*) ((nint) @in + 392) * *(int*) ((nint) @in + 384);
    uint boxBytes = boxWidth * (uint) channels;
    uint norm = 16777216U / (boxWidth * boxHeight);
    uint stepY = (uint) ((srcHeight - (int) boxHeight) * 65536 + 65535) / (outHeight - 1U);
    uint stepX = (uint) ((srcWidth - (int) boxWidth) * 65536 + 65535) / (outWidth - 1U);
    uint srcY = 0U;
    if (channels == 3)
    {
      for (uint row = 0U; row < outHeight; ++row)
      {
        byte* srcRow = (byte*) ((int) (srcY >> 16) * *(int*) ((nint) @in + 392) * *(int*) ((nint) @in + 384) + *(int*) ((nint) @in + 4));
        byte* dest = (byte*) (*(int*) ((nint) outImage + 392) * *(int*) ((nint) outImage + 384) * (int) row + *(int*) ((nint) outImage + 4));
        uint srcX = 0U;
        for (uint col = 0U; col < outWidth; ++col)
        {
          uint sumR = 0U;
          uint sumG = 0U;
          uint sumB = 0U;
          byte* line = srcRow + (int) ((srcX >> 16) * 3U) + 1;
          for (uint boxRow = 0U; boxRow < boxHeight; ++boxRow)
          {
            if (0U < boxBytes)
            {
              byte* pixel = line;
              for (uint k = (boxBytes - 1U) / 3U + 1U; k > 0U; --k)
              {
                sumR += pixel[-1];
                sumG += pixel[0];
                sumB += pixel[1];
                pixel += 3;
              }
            }
            line += srcStride;
          }
          *dest++ = (byte) ((uint) ((int) (sumR * norm) + 12) >> 24);
          *dest++ = (byte) ((uint) ((int) (sumG * norm) + 12) >> 24);
          *dest++ = (byte) ((uint) ((int) (sumB * norm) + 12) >> 24);
          srcX += stepX;
        }
        srcY += stepY;
      }
    }
    else
    {
      for (uint row = 0U; row < outHeight; ++row)
      {
        byte* srcRow = (byte*) ((int) (srcY >> 16) * *(int*) ((nint) @in + 392) * *(int*) ((nint) @in + 384) + *(int*) ((nint) @in + 4));
        byte* dest = (byte*) (*(int*) ((nint) outImage + 392) * *(int*) ((nint) outImage + 384) * (int) row + *(int*) ((nint) outImage + 4));
        uint srcX = 0U;
        for (uint col = 0U; col < outWidth; ++col)
        {
          byte* boxStart = srcRow + (int) (srcX >> 16) * channels;
          for (int channel = 0; channel < channels; ++channel)
          {
            byte* line = boxStart + channel;
            uint sum = 0U;
            for (uint boxRow = 0U; boxRow < boxHeight; ++boxRow)
            {
              for (uint offset = 0U; offset < boxBytes; offset += (uint) channels)
                sum += line[(int) offset];
              line += srcStride;
            }
            *dest++ = (byte) ((uint) ((int) (sum * norm) + 12) >> 24);
          }
          srcX += stepX;
        }
        srcY += stepY;
      }
    }
    return outImage;
  }

  internal static void InitCos40_18()
  {
    Module1.ko = (float) Math.Cos(0.6981311111111111);
  }

  internal static void InitCos3_18()
  {
    Module1.kk = Math.Cos(0.05235987715423107);
  }

  /// <summary>
  /// Decides whether two segments, each given by two points, are close enough to parallel and far
  /// enough apart to give a usable vanishing point, and writes that point to vp. Returns 1 when the
  /// pair is accepted, 0 otherwise.
  /// </summary>
  internal static unsafe int ComputeVP(
    DPoint* line1p1,
    DPoint* line1p2,
    DPoint* line2p1,
    DPoint* line2p2,
    float cosMaxAng,
    VP* vp)
  {
    float x1 = *(float*) line1p1;
    float y1 = *(float*) ((nint) line1p1 + 4);
    float x2 = *(float*) line1p2;
    float y2 = *(float*) ((nint) line1p2 + 4);
    double dy1 = (double) y2 - (double) y1;
    double dx1 = (double) x2 - (double) x1;
    float len1 = (float) Math.Sqrt((float) (dx1 * dx1 + dy1 * dy1));
    float x3 = *(float*) line2p1;
    float y3 = *(float*) ((nint) line2p1 + 4);
    float x4 = *(float*) line2p2;
    float y4 = *(float*) ((nint) line2p2 + 4);
    double dy2 = (double) y4 - (double) y3;
    double dx2 = (double) x4 - (double) x3;
    float len2 = (float) Math.Sqrt((float) (dx2 * dx2 + dy2 * dy2));
    // |dot| below len1*len2*cosMaxAng means the angle between the segments exceeds the limit, so
    // the pair is rejected.
    if ((double) (float) Math.Abs((double) (float) (dx2 * dx1 + dy2 * dy1)) < (double) (float) ((double) len1 * (double) cosMaxAng * len2))
      return 0;
    float c1 = (float) ((double) y2 * (double) x1 - (double) x2 * (double) y1);
    float c2 = (float) ((double) y4 * (double) x3 - (double) x4 * (double) y3);
    // Homogeneous intersection: each line is (y1-y2, x2-x1, x1*y2-x2*y1), and the point is their
    // cross product, stored at bytes 8, 12 and 16.
    float hx = (float) (c2 * dx1 - c1 * dx2);
    *(float*) ((nint) vp + 8) = hx;
    double ny2 = (double) y3 - (double) y4;
    double ny1 = (double) y1 - (double) y2;
    float hy = (float) (c1 * ny2 - c2 * ny1);
    *(float*) ((nint) vp + 12) = hy;
    float hw = (float) (ny1 * dx2 - ny2 * dx1);
    *(float*) ((nint) vp + 16) = hw;
    // The sign is flipped so the third component is non-negative, and the vector is then scaled to
    // unit length.
    if (hw < 0f)
    {
      *(float*) ((nint) vp + 16) = -hw;
      *(float*) ((nint) vp + 12) = -hy;
      *(float*) ((nint) vp + 8) = -hx;
    }
    double vy = *(float*) ((nint) vp + 12);
    double vx = *(float*) ((nint) vp + 8);
    double vw = *(float*) ((nint) vp + 16);
    float norm = (float) Math.Sqrt((float) (vx * vx + vy * vy + vw * vw));
    float nx = (float) ((double) *(float*) ((nint) vp + 8) / (double) norm);
    *(float*) ((nint) vp + 8) = nx;
    float ny = (float) ((double) *(float*) ((nint) vp + 12) / (double) norm);
    *(float*) ((nint) vp + 12) = ny;
    float nw = (float) ((double) *(float*) ((nint) vp + 16) / (double) norm);
    *(float*) ((nint) vp + 16) = nw;
    if (nw < 0.0001)
    {
      if (nx > 0f)
        *(float*) vp = float.MaxValue;
      else
        *(float*) vp = float.MinValue;
      if (ny > 0f)
        *(float*) ((nint) vp + 4) = float.MaxValue;
      else
        *(float*) ((nint) vp + 4) = float.MinValue;
      float direction = (float) Math.Atan2(ny, nx);
      *(float*) ((nint) vp + 20) = direction;
      *(float*) ((nint) vp + 24) = Module1.kq;
      *(float*) ((nint) vp + 28) = direction;
      float separation = (float) ((double) (float) Math.Abs((double) (float) (((double) y3 - (double) y1) * dx2 - ((double) x3 - (double) x1) * dy2)) / (double) len2);
      *(float*) ((nint) vp + 32) = separation;
      return separation < 30.0 ? 0 : 1;
    }
    // Example: segments (0,0)-(100,0) and (0,50)-(100,40) meet at (500, 0).
    float vpX = (float) ((double) nx / (double) nw);
    *(float*) vp = vpX;
    float vpY = (float) ((double) ny / (double) *(float*) ((nint) vp + 16));
    *(float*) ((nint) vp + 4) = vpY;
    double dy = (double) vpY - (double) y1;
    double dx = (double) vpX - (double) x1;
    float dist1 = (float) (dx * dx + dy * dy);
    // A point within 10 pixels (squared distance 100) of any endpoint is rejected, as is one
    // closer than a segment's length to both ends of that segment.
    if (dist1 < 100.0)
      return 0;
    dy = (double) vpY - (double) y2;
    dx = (double) vpX - (double) x2;
    float dist2 = (float) (dx * dx + dy * dy);
    if (dist2 < 100.0)
      return 0;
    double len = len1;
    float lenSquared = (float) (len * len);
    if (dist1 < lenSquared && dist2 < lenSquared)
      return 0;
    dy = (double) vpY - (double) y3;
    dx = (double) vpX - (double) x3;
    float dist3 = (float) (dx * dx + dy * dy);
    if (dist3 < 100.0)
      return 0;
    dy = (double) vpY - (double) y4;
    dx = (double) vpX - (double) x4;
    float dist4 = (float) (dx * dx + dy * dy);
    if (dist4 < 100.0)
      return 0;
    len = len2;
    lenSquared = (float) (len * len);
    if (dist3 < lenSquared && dist4 < lenSquared)
      return 0;
    float separation1;
    if (dist1 > dist2)
      separation1 = (float) ((double) (float) Math.Abs((double) (float) (((double) y3 - (double) y1) * dx2 - ((double) x3 - (double) x1) * dy2)) / (double) len2);
    else
      separation1 = (float) ((double) (float) Math.Abs((double) (float) (((double) y3 - (double) y2) * dx2 - ((double) x3 - (double) x2) * dy2)) / (double) len2);
    float separation2;
    if (dist3 > dist4)
      separation2 = (float) ((double) (float) Math.Abs((double) (float) (((double) y2 - (double) y3) * dx1 - ((double) x2 - (double) x3) * dy1)) / (double) len1);
    else
      separation2 = (float) ((double) (float) Math.Abs((double) (float) (((double) y2 - (double) y4) * dx1 - ((double) x2 - (double) x4) * dy1)) / (double) len1);
    float maxSeparation = separation1 > separation2 ? separation1 : separation2;
    *(float*) ((nint) vp + 32) = maxSeparation;
    if (maxSeparation < 30.0)
      return 0;
    *(float*) ((nint) vp + 20) = (float) Math.Atan2(ny, nx);
    // An accepted point also gets the direction atan2(y, x) at byte 20, acos(w) at 24 and
    // computeBiSector's result at 28.
    float w = *(float*) ((nint) vp + 16);
    *(float*) ((nint) vp + 24) = (float) Math.Acos(w);
    *(float*) ((nint) vp + 28) = Module1.computeBiSector(line1p1, line1p2, line2p1, line2p2, vp);
    return 1;
  }

  /// <summary>
  /// Crossing-number test against the four (x, y) float vertices at pts: each edge crossing the
  /// horizontal through testy to the right of testx flips the result, so 1 means inside. For the
  /// square (0,0),(10,0),(10,10),(0,10), the point (5,5) crosses only the edge at x = 10 and
  /// returns 1.
  /// </summary>
  internal static unsafe int pnpoly(float testx, float testy, DPoint* pts)
  {
    int inside = 0;
    float* coords = (float*) pts;
    int previous = 3;
    for (int index = 0; index < 4; previous = index++)
    {
      float current = coords[index * 2 + 1];
      float prior = coords[previous * 2 + 1];
      int currentAbove = current > testy ? 1 : 0;
      int priorAbove = prior > testy ? 1 : 0;
      if (currentAbove != priorAbove)
      {
        float currentX = coords[index * 2];
        if (testx < ((double) testy - (double) current) * ((double) coords[previous * 2] - (double) currentX) / ((double) prior - (double) current) + currentX)
          inside = inside == 0 ? 1 : 0;
      }
    }
    return inside;
  }

  /// <summary>
  /// Scales the four corners about their average point in place: corners
  /// (0,0),(10,0),(10,10),(0,10) with scale 1.2 move to (-1,-1),(11,-1),(11,11),(-1,11).
  /// </summary>
  internal static unsafe void scaleQuad(DPoint* corners, float scale)
  {
    float* coords = (float*) corners;
    float centerX = (float) ((float) ((float) ((float) (coords[0] + 0.0) + coords[2]) + coords[4]) + coords[6]);
    float centerY = (float) ((float) ((float) ((float) (coords[1] + 0.0) + coords[3]) + coords[5]) + coords[7]);
    centerX = centerX * 0.25f;
    centerY = centerY * 0.25f;
    coords[0] = (float) ((float) ((float) (coords[0] - centerX) * scale) + centerX);
    coords[1] = (float) ((float) ((float) (coords[1] - centerY) * scale) + centerY);
    coords[2] = (float) ((float) ((float) (coords[2] - centerX) * scale) + centerX);
    coords[3] = (float) ((float) ((float) (coords[3] - centerY) * scale) + centerY);
    coords[4] = (float) ((float) ((float) (coords[4] - centerX) * scale) + centerX);
    coords[5] = (float) ((float) ((float) (coords[5] - centerY) * scale) + centerY);
    coords[6] = (float) ((float) ((float) (coords[6] - centerX) * scale) + centerX);
    coords[7] = (float) ((float) ((float) (coords[7] - centerY) * scale) + centerY);
  }

  internal static void InitCos40_19()
  {
    Module1.kz = (float) Math.Cos(0.6981311111111111);
  }

  internal static void InitCos3_19()
  {
    Module1.kv = Math.Cos(0.05235987715423107);
  }

  /// <summary>
  /// Fills each zero label in a width by height grid of 8-byte PixLab records with the largest
  /// nonzero label among its up to eight neighbours; the label stays 0 when no neighbour has one.
  /// </summary>
  internal static unsafe void RemvWatershed(PixLab* pw, int width, int height)
  {
    int row = 0;
    if (0 < height)
    {
      PixLab* rowPtr = pw;
      int rowBytes = width * 8;
      do
      {
        PixLab* pixLabPtr = rowPtr;
        int col = 0;
        if (0 < width)
        {
          do
          {
            // Updates happen in place in row-major order, so a pixel can pick up a label written
            // earlier in the same pass into its upper or left neighbour.
            if (*(int*) pixLabPtr == 0)
            {
              int maxLabel = 0;
              int dy = -1;
              do
              {
                int dx = -1;
                do
                {
                  if (dy != 0 || dx != 0)
                  {
                    int neighborRow = row + dy;
                    if (neighborRow >= 0 && neighborRow <= height - 1)
                    {
                      int neighborCol = col + dx;
                      if (neighborCol >= 0 && neighborCol <= width - 1)
                      {
                        int label = *(int*) ((neighborRow * width + neighborCol) * 8 + (nint) pw);
                        if (label != 0)
                        {
                          int larger;
                          if (label <= maxLabel)
                            larger = maxLabel;
                          else
                            larger = label;
                          maxLabel = larger;
                        }
                      }
                    }
                  }
                  ++dx;
                }
                while (dx <= 1);
                ++dy;
              }
              while (dy <= 1);
              *(int*) pixLabPtr = maxLabel;
            }
            ++col;
            pixLabPtr = (PixLab*) ((nint) pixLabPtr + 8);
          }
          while (col < width);
        }
        ++row;
        rowPtr = (PixLab*) (rowBytes + (nint) rowPtr);
      }
      while (row < height);
    }
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static bool IsOutsideDllMain()
  {
    // Returns true unless the stored reason is 0 or 1, which for DllMain are the process-detach
    // and process-attach codes; uint.MaxValue also gives true.
    if (Module1.__native_dllmain_reason == uint.MaxValue)
      return true;
    return Module1.__native_dllmain_reason != 1U && Module1.__native_dllmain_reason != 0U;
  }

  /// <summary>
  /// Keeps both the original load failure and the one raised afterwards inside a single exception.
  /// </summary>
  internal static void ThrowNestedModuleLoadException(Exception innerException, Exception nestedException)
  {
    throw new ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
  }

  internal static void ThrowModuleLoadException(string errorMessage)
  {
    throw new ModuleLoadException(errorMessage);
  }

  internal static void ThrowModuleLoadException(string errorMessage, Exception innerException)
  {
    throw new ModuleLoadException(errorMessage, innerException);
  }

  internal static void RegisterModuleUninitializer(EventHandler handler) => ModuleUninitializer._ModuleUninitializer.AddHandler(handler);

  [SecuritySafeCritical]
  internal static unsafe Guid ToManagedGuid(_GUID* guid)
  {
    // Reads the 16-byte GUID layout: a uint, two ushorts, then eight single bytes in order.
    return new Guid((uint) *(int*) guid, *(ushort*) ((nint) guid + 4), *(ushort*) ((nint) guid + 6), *(byte*) ((nint) guid + 8), *(byte*) ((nint) guid + 9), *(byte*) ((nint) guid + 10), *(byte*) ((nint) guid + 11), *(byte*) ((nint) guid + 12), *(byte*) ((nint) guid + 13), *(byte*) ((nint) guid + 14), *(byte*) ((nint) guid + 15));
  }

  /// <summary>
  /// Ignores cookie and returns 0.
  /// </summary>
  [SecuritySafeCritical]
  internal static unsafe int KeepAliveCallback(void* cookie)
  {
    GC.KeepAlive(int.MaxValue);
    return 0;
  }

  [SecuritySafeCritical]
  [return: MarshalAs(UnmanagedType.U1)]
  internal static bool NeedsInitialization()
  {
    // True when rv() holds and lw is false, or when rw() holds, ly is false and native startup is
    // still in the __uninitialized state.
    return rv() && !Module1.lw || rw() && !Module1.ly && Module1.__native_startup_state == __enative_startup_state.__uninitialized;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static bool IsInitializationComplete() => Module1.lx;

  /// <summary>
  /// Each Reset method returns one startup field to its starting value: 0, false or NotStarted.
  /// </summary>
  internal static void ResetModuleInitialized() => Module1.moduleInitialized = 0;

  internal static void ResetModuleUninitialized() => Module1.moduleUninitialized = 0;

  internal static void ResetDefaultDomainFlag() => Module1.defaultDomainFlag = false;

  internal static void ResetPerAppDomainInitState() => Module1.perAppDomainInitState = Progress.State.NotStarted;

  internal static void ResetNativeInitState() => Module1.nativeInitState = Progress.State.NotStarted;

  internal static void ResetPerProcessInitState() => Module1.perProcessInitState = Progress.State.NotStarted;

  internal static void ResetVtableInitState() => Module1.vtableInitState = Progress.State.NotStarted;

  [SecurityCritical]
  internal static unsafe void InitializeDefaultAppDomain(LanguageSupport* support)
  {
    // The handle's string is set first because Initialize's catch blocks turn whatever string the
    // handle holds into the ModuleLoadException message.
    Module1.SetHandleTarget((bs*) support, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
    Module1.rz();
  }

  [DebuggerStepThrough]
  [SecurityCritical]
  internal static unsafe void RegisterUnloadEvents(LanguageSupport* support)
  {
    Module1.SetHandleTarget((bs*) support, "The C++ module failed to load during registration for the unload events.\n");
    Module1.RegisterModuleUninitializer(new EventHandler(Module1.DomainUnload));
  }

  [SecurityCritical]
  internal static void UninitializeAppDomain() => _app_exit_callback();

  /// <summary>
  /// Runs _exit_callback and then, if mc is set, the C runtime's _cexit, marking native startup
  /// uninitialized. lw, mc and ly all end up false.
  /// </summary>
  [SecurityCritical]
  internal static unsafe int ExitCallback(void* cookie)
  {
    _exit_callback();
    Module1.lw = false;
    if (Module1.mc)
    {
      Module1._cexit();
      Module1.__native_startup_state = __enative_startup_state.__uninitialized;
      Module1.mc = false;
    }
    Module1.ly = false;
    return 0;
  }

  [PrePrepareMethod]
  [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
  [SecurityCritical]
  internal static void DomainUnload(object source, EventArgs arguments)
  {
    // Only the first call after initialization proceeds, since the exchange returns 1 on any later
    // call. Example: with two domains counted in lz, the first unload lowers it to 1 and skips ss.
    if (Module1.moduleInitialized == 0 || Interlocked.Exchange(ref Module1.moduleUninitialized, 1) != 0)
      return;
    bool lastDomain = Interlocked.Decrement(ref Module1.lz) == 0;
    Module1.UninitializeAppDomain();
    if (!lastDomain)
      return;
    Module1.ss();
  }

  [DebuggerStepThrough]
  [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
  [SecurityCritical]
  internal static unsafe void Cleanup(LanguageSupport* support, Exception innerException)
  {
    // Undoes Initialize's domain count after a failure; any exception raised here is wrapped,
    // together with the original one, in a nested load exception.
    try
    {
      bool lastDomain = Interlocked.Decrement(ref Module1.lz) == 0;
      Module1.UninitializeAppDomain();
      if (!lastDomain)
        return;
      Module1.ss();
    }
    catch (Exception ex)
    {
      Module1.ThrowNestedModuleLoadException(innerException, ex);
    }
    catch
    {
      Module1.ThrowNestedModuleLoadException(innerException, null);
    }
  }

  [SecurityCritical]
  internal static unsafe LanguageSupport* ConstructLanguageSupport(LanguageSupport* support)
  {
    // Allocates the GCHandle whose value lives in the first 4 bytes of support;
    // DestructLanguageSupport frees it.
    Module1.AllocateHandle((bs*) support);
    return support;
  }

  [SecurityCritical]
  internal static unsafe void DestructLanguageSupport(LanguageSupport* support)
  {
    Module1.FreeHandle((bs*) support);
  }

  [SecurityCritical]
  [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
  [DebuggerStepThrough]
  internal static unsafe void Initialize(LanguageSupport* support)
  {
    bool counted = false;
    // The increment sits in the finally of an empty try inside a constrained region, so an
    // asynchronous abort cannot separate it from setting counted. counted then tells the catch
    // blocks whether Cleanup must undo the increment.
    RuntimeHelpers.PrepareConstrainedRegions();
    try
    {
      Module1.SetHandleTarget((bs*) support, "The C++ module failed to load.\n");
      RuntimeHelpers.PrepareConstrainedRegions();
      try
      {
      }
      finally
      {
        Interlocked.Increment(ref Module1.lz);
        counted = true;
      }
      Module1.sp(support);
    }
    catch (Exception ex)
    {
      if (counted)
        Module1.Cleanup(support, ex);
      Module1.ThrowModuleLoadException(Module1.GetHandleTarget((bs*) support), ex);
    }
    catch
    {
      if (counted)
        Module1.Cleanup(support, null);
      Module1.ThrowModuleLoadException(Module1.GetHandleTarget((bs*) support), null);
    }
  }

  [SecuritySafeCritical]
  [DebuggerStepThrough]
  internal static unsafe bs* AllocateHandle(bs* handle)
  {
    // Stores the new handle's value as a 32-bit int in the first 4 bytes of handle; FreeHandle
    // frees it and zeroes those bytes.
    IntPtr allocated = (IntPtr) GCHandle.Alloc(null);
    *(int*) handle = (int) allocated.ToPointer();
    return handle;
  }

  [SecurityCritical]
  [DebuggerStepThrough]
  internal static unsafe void FreeHandle(bs* handle)
  {
    GCHandle gcHandle = (GCHandle) new IntPtr(*(int*) handle);
    gcHandle.Free();
    *(int*) handle = 0;
  }

  [SecurityCritical]
  [DebuggerStepThrough]
  internal static unsafe bs* SetHandleTarget(bs* handle, string t)
  {
    GCHandle gcHandle = (GCHandle) new IntPtr(*(int*) handle);
    gcHandle.Target = t;
    return handle;
  }

  [SecuritySafeCritical]
  internal static unsafe string GetHandleTarget(bs* handle)
  {
    GCHandle gcHandle = (GCHandle) new IntPtr(*(int*) handle);
    return (string) gcHandle.Target;
  }

  [SecurityCritical]
  [DebuggerStepThrough]
  internal static unsafe ValueType GetLockHandle()
  {
    // Returns the GCHandle boxed as a ValueType, or null while lockHandle is null.
    if (Module1.lockHandle != null)
    {
      IntPtr gc = new IntPtr(Module1.lockHandle);
      return (ValueType) GCHandle.FromIntPtr(gc);
    }
    return null;
  }

  [DebuggerStepThrough]
  [SecurityCritical]
  internal static unsafe void SetLockObject(object value)
  {
    Module1.lockHandle = null;
    Module1.tf(value);
  }

  [DebuggerStepThrough]
  [SecuritySafeCritical]
  [return: MarshalAs(UnmanagedType.U1)]
  internal static bool HasLockObject()
  {
    return Module1.tg() != null;
  }

  [SecurityCritical]
  [DebuggerStepThrough]
  internal static void AddLockReference()
  {
    // A new lock object resets the count to 0 before the increment, so the first reference leaves
    // it at 1.
    if (!Module1.HasLockObject())
    {
      Module1.SetLockObject(new object());
      Module1.lockRefCount = 0;
    }
    Module1.lockRefCount = Module1.lockRefCount + 1;
  }

  [DebuggerStepThrough]
  [SecurityCritical]
  internal static void ReleaseLockReference()
  {
    Module1.lockRefCount = Module1.lockRefCount - 1;
    if (Module1.lockRefCount != 0)
      return;
    Module1.ti();
  }

  [SecurityCritical]
  [DebuggerStepThrough]
  [return: MarshalAs(UnmanagedType.U1)]
  internal static bool TryAcquireLock()
  {
    // The reference is counted even when false is returned, since AddLockReference runs before the
    // check.
    Module1.AddLockReference();
    return Module1.HasLockObject();
  }

  [DebuggerStepThrough]
  [SecurityCritical]
  internal static void ReleaseLock() => Module1.ReleaseLockReference();

  [DebuggerStepThrough]
  [SecurityCritical]
  internal static unsafe int _initatexit_m()
  {
    // When the lock is acquired, takes 128 bytes of unmanaged memory for 32 entries, stores the
    // encoded address in both mh and mi, sets mg to 32 and returns 1; otherwise returns 0.
    int result = 0;
    if (Module1.TryAcquireLock())
    {
      IntPtr intPtr = Marshal.AllocHGlobal(128);
      Module1.mh = (delegate*<void> *) Module1.EncodePointer((void*) intPtr);
      Module1.mi = Module1.mh;
      Module1.mg = 32U;
      result = 1;
    }
    return result;
  }

  [SecurityCritical]
  [DebuggerStepThrough]
  internal static unsafe int _initatexit_app_domain()
  {
    // Same setup for the application-domain list, except that 1 is returned even when the lock is
    // not acquired.
    if (Module1.TryAcquireLock())
    {
      IntPtr intPtr = Marshal.AllocHGlobal(128);
      Module1.__onexitbegin_app_domain = (delegate*<void> *) Module1.EncodePointer((void*) intPtr);
      Module1.__onexitend_app_domain = Module1.__onexitbegin_app_domain;
      Module1.__exit_list_size_app_domain = 32U;
    }
    return 1;
  }

  [DebuggerStepThrough]
  internal static ModuleHandle GetThisModuleHandle() => typeof (ThisModule).Module.ModuleHandle;

  [DebuggerStepThrough]
  [SecurityCritical]
  internal static unsafe delegate*<void*> ResolveFunctionPointer(delegate*<void*> methodToken)
  {
    // Treats the pointer value as a metadata token, resolves it against this module, and returns
    // the method's native entry point.
    return (delegate*<void*>) (void*) Module1.GetThisModuleHandle().ResolveMethodHandle((int) (void*) methodToken).GetFunctionPointer();
  }
}
