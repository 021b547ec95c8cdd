using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// The native types Module1 addresses by byte offset. Each is an opaque block of the size its
// offsets imply; a named field is declared only where the engine's code reads one by name.

/// <summary>
/// +0 unused, +4 pixel data address (int), +8 name (chars up to +384), +384 width, +388 height,
/// +392 bytes a pixel, +396 and +400 x and y resolution (float).
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 404)]
[NativeCppClass]
internal struct Image
{
}

/// <summary>An Image of 1 byte a pixel.</summary>
[StructLayout(LayoutKind.Sequential, Size = 404)]
[NativeCppClass]
internal struct GRAYImage
{
}

/// <summary>An Image of 3 bytes a pixel: R, G, B.</summary>
[StructLayout(LayoutKind.Sequential, Size = 404)]
[NativeCppClass]
internal struct RGBImage
{
}

/// <summary>+0 and +4: two float coordinates.</summary>
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct DPoint
{
}

/// <summary>+0 and +4: two int coordinates.</summary>
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct tagPOINT
{
}

/// <summary>+0 row and +4 column (int), +8 angle (float).</summary>
[StructLayout(LayoutKind.Sequential, Size = 12)]
[NativeCppClass]
internal struct MPoint
{
}

/// <summary>
/// +0 theta in degrees and +4 rho (float), with rho = row * cos(theta) + column * sin(theta);
/// +8 support (float); +12 and +16 the first end point's row and column, +20 and +24 the second's
/// (float); +28 owner (int).
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 32)]
[NativeCppClass]
internal struct LINE
{
}

/// <summary>Four CORNERs, 24 bytes apart: upper-left, upper-right, lower-right, lower-left.</summary>
[StructLayout(LayoutKind.Sequential, Size = 96)]
[NativeCppClass]
internal struct QUADRILATERAL
{
}

/// <summary>+0 row and +4 column (float), +16 and +20 the scores of its two sides.</summary>
[StructLayout(LayoutKind.Sequential, Size = 24)]
[NativeCppClass]
internal struct CORNER
{
}

[StructLayout(LayoutKind.Sequential, Size = 44)]
[NativeCppClass]
internal struct QUAD_SIDE_DATA
{
}

/// <summary>
/// +0 and +4 the point, +8 to +16 its normalised homogeneous form, +20 direction, +24 angle, +28
/// bisector, +32 separation (all float).
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 36)]
[NativeCppClass]
internal struct VP
{
}

[StructLayout(LayoutKind.Sequential, Size = 12)]
[NativeCppClass]
internal struct BGInfo
{
}

/// <summary>+0 the buffer address (int).</summary>
[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct EdgeMap
{
}

/// <summary>+0 first node, +4 and +8 (int).</summary>
[StructLayout(LayoutKind.Sequential, Size = 12)]
[NativeCppClass]
internal struct LineChain
{
  /// <summary>+4 next node and +8 payload address (int).</summary>
  [StructLayout(LayoutKind.Sequential, Size = 12)]
  [NativeCppClass]
  internal struct LineChainNode
  {
  }
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct PixLab
{
}

[StructLayout(LayoutKind.Sequential, Size = 32)]
[NativeCppClass]
internal struct _iobuf
{
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
internal struct _GUID
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct _EXCEPTION_POINTERS
{
}

/// <summary>+0 the handle of a bs.</summary>
[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct LanguageSupport
{
}

/// <summary>+0 a GCHandle kept as an int.</summary>
[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct bs
{
}
