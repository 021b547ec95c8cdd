// STAND-IN for DirectShowLib, the DirectShow interop library, which NuGet does not serve here. It
// holds only the members that DsCamera and PageLift7 call. DirectShow and the camera are devices
// these machines lack: the device enumeration finds no video input device, so the program takes
// its own no-camera path, and the filter classes stand for no filter (they implement none of the
// graph interfaces, so the casts the program makes of them give null and it falls back as it does
// when a graph cannot be built).
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace DirectShowLib
{
    public enum PinDirection
    {
        Input,
        Output
    }

    [Flags]
    public enum WindowStyle
    {
        ClipChildren = 0x02000000,
        ClipSiblings = 0x04000000,
        Child = 0x40000000
    }

    public enum OABool
    {
        False = 0,
        True = -1
    }

    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("860bb310-5d01-11d0-bd3b-00a0c911ce86");
    }

    public static class PinCategory
    {
        public static readonly Guid Capture = new Guid("fb6c4281-0353-11d1-905f-0000c0cc16ba");
        public static readonly Guid Preview = new Guid("fb6c4282-0353-11d1-905f-0000c0cc16ba");
    }

    public static class MediaType
    {
        public static readonly Guid Video = new Guid("73646976-0000-0010-8000-00aa00389b71");
    }

    public static class MediaSubType
    {
        public static readonly Guid RGB24 = new Guid("e436eb7d-524f-11ce-9f53-0020af0ba770");
    }

    public static class FormatType
    {
        public static readonly Guid VideoInfo = new Guid("05589f80-c356-11ce-bf01-00aa0055595a");
    }

    /// <summary>
    /// A media type; its format block, when there is one, lies in task memory at formatPtr.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class AMMediaType
    {
        public Guid majorType;
        public Guid subType;
        public bool fixedSizeSamples;
        public bool temporalCompression;
        public int sampleSize;
        public Guid formatType;
        public IntPtr unkPtr;
        public int formatSize;
        public IntPtr formatPtr;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct DsRect
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public class BitmapInfoHeader
    {
        public int Size;
        public int Width;
        public int Height;
        public short Planes;
        public short BitCount;
        public int Compression;
        public int ImageSize;
        public int XPelsPerMeter;
        public int YPelsPerMeter;
        public int ClrUsed;
        public int ClrImportant;
    }

    /// <summary>
    /// The video format block: source and target rectangles, rates, frame time and the frame's
    /// bitmap header.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class VideoInfoHeader
    {
        public DsRect SrcRect;
        public DsRect TargetRect;
        public int BitRate;
        public int BitErrorRate;
        public long AvgTimePerFrame;
        public BitmapInfoHeader BmiHeader = new BitmapInfoHeader();
    }

    public interface IPin
    {
    }

    public interface IBaseFilter
    {
    }

    public interface IMediaSample
    {
    }

    public interface IFilterGraph2
    {
        int AddSourceFilterForMoniker(IMoniker pMoniker, IBindCtx pCtx, string lpcwstrFilterName, out IBaseFilter ppFilter);

        int AddFilter(IBaseFilter pFilter, string pName);

        int Connect(IPin ppinOut, IPin ppinIn);
    }

    public interface IMediaControl
    {
        int Run();

        void StopWhenReady();
    }

    public interface IVideoWindow
    {
        int put_Owner(IntPtr Owner);

        int put_WindowStyle(WindowStyle WindowStyle);

        int SetWindowPosition(int Left, int Top, int Width, int Height);

        int put_Visible(OABool Visible);
    }

    public interface ISampleGrabberCB
    {
        int SampleCB(double SampleTime, IMediaSample pSample);

        int BufferCB(double SampleTime, IntPtr pBuffer, int BufferLen);
    }

    public interface ISampleGrabber
    {
        int SetMediaType(AMMediaType pType);

        int GetConnectedMediaType(AMMediaType pType);

        int SetCallback(ISampleGrabberCB pCallback, int WhichMethodToCallback);
    }

    public interface IAMStreamConfig
    {
        int SetFormat(AMMediaType pmt);

        int GetFormat(out AMMediaType pmt);

        int GetNumberOfCapabilities(out int piCount, out int piSize);

        int GetStreamCaps(int iIndex, out AMMediaType ppmt, IntPtr pSCC);
    }

    public class FilterGraph
    {
    }

    public class SampleGrabber
    {
    }

    public class SmartTee
    {
    }

    public class VideoRendererDefault
    {
    }

    /// <summary>
    /// A device of a category: its moniker, its friendly name and its device path.
    /// </summary>
    public class DsDevice
    {
        public IMoniker Mon { get; private set; }

        public string Name { get; private set; }

        public string DevicePath { get; private set; }

        /// <summary>
        /// The devices of the category; there is no device layer here, so there are none.
        /// </summary>
        public static DsDevice[] GetDevicesOfCat(Guid FilterCategory)
        {
            return new DsDevice[0];
        }
    }

    public static class DsError
    {
        /// <summary>
        /// Throws the exception that a failing HRESULT (below zero) stands for.
        /// </summary>
        public static void ThrowExceptionForHR(int hr)
        {
            if (hr < 0)
            {
                Marshal.ThrowExceptionForHR(hr);
            }
        }
    }

    public static class DsUtils
    {
        /// <summary>
        /// Frees the media type's format block and its object reference; a null type is left alone.
        /// </summary>
        public static void FreeAMMediaType(AMMediaType mediaType)
        {
            if (mediaType == null)
            {
                return;
            }
            if (mediaType.formatPtr != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(mediaType.formatPtr);
                mediaType.formatPtr = IntPtr.Zero;
                mediaType.formatSize = 0;
            }
            if (mediaType.unkPtr != IntPtr.Zero)
            {
                Marshal.Release(mediaType.unkPtr);
                mediaType.unkPtr = IntPtr.Zero;
            }
        }
    }

    /// <summary>
    /// Finds a filter's pins; the filters of this stand-in have none.
    /// </summary>
    public static class DsFindPin
    {
        public static IPin ByCategory(IBaseFilter vSource, Guid PinCategory, int iIndex)
        {
            return null;
        }

        public static IPin ByDirection(IBaseFilter vSource, PinDirection vDir, int iIndex)
        {
            return null;
        }

        public static IPin ByName(IBaseFilter vSource, string vPinName)
        {
            return null;
        }
    }
}
