using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using DirectShowLib;

namespace DsCamera
{
    public class Resolutions
    {
        /// <summary>
        /// One frame format a camera offers.
        /// </summary>
        public class Resolution
        {
            public int Width { get; set; }
            public int Height { get; set; }
            public int BitDepth { get; set; }
        }

        /// <summary>
        /// The frame sizes the device's capture pin offers, each once, at the greatest bit depth
        /// offered for it, in the order the pin lists them. Empty when the device cannot be opened
        /// or has no capture pin.
        /// </summary>
        public List<Resolution> GetMaxBitDepthResolutions(DsDevice dev)
        {
            List<Resolution> resolutions = new List<Resolution>();
            IFilterGraph2 filterGraph = new FilterGraph() as IFilterGraph2;
            IBaseFilter capFilter = null;
            IPin capturePin = null;

            try
            {
                // Add the video device
                int hr = filterGraph.AddSourceFilterForMoniker(dev.Mon, null, dev.Name, out capFilter);
                DsError.ThrowExceptionForHR(hr);

                capturePin = DsFindPin.ByCategory(capFilter, PinCategory.Capture, 0);
                IAMStreamConfig streamConfig = capturePin as IAMStreamConfig;

                int count;
                int size;
                hr = streamConfig.GetNumberOfCapabilities(out count, out size);
                DsError.ThrowExceptionForHR(hr);

                // The capabilities structure is not read, but the pin needs room to write it.
                IntPtr caps = Marshal.AllocCoTaskMem(size);
                try
                {
                    for (int index = 0; index < count; index++)
                    {
                        AMMediaType media;
                        if (streamConfig.GetStreamCaps(index, out media, caps) != 0)
                        {
                            continue;
                        }

                        try
                        {
                            // Only VideoInfo formats carry the frame size this list shows
                            if (media.formatType == FormatType.VideoInfo && media.formatPtr != IntPtr.Zero)
                            {
                                VideoInfoHeader v = (VideoInfoHeader)Marshal.PtrToStructure(media.formatPtr, typeof(VideoInfoHeader));
                                AddOrDeepen(resolutions, v.BmiHeader.Width, v.BmiHeader.Height, v.BmiHeader.BitCount);
                            }
                        }
                        finally
                        {
                            DsUtils.FreeAMMediaType(media);
                        }
                    }
                }
                finally
                {
                    Marshal.FreeCoTaskMem(caps);
                }
            }
            catch
            {
                // A device that cannot be opened offers no resolution
            }
            finally
            {
                if (capturePin != null)
                {
                    Marshal.ReleaseComObject(capturePin);
                }
                if (capFilter != null)
                {
                    Marshal.ReleaseComObject(capFilter);
                }
                if (filterGraph != null)
                {
                    Marshal.ReleaseComObject(filterGraph);
                }
            }

            return resolutions;
        }

        /// <summary>
        /// Adds the frame size, or raises the bit depth kept for it when it is listed already.
        /// </summary>
        private static void AddOrDeepen(List<Resolution> resolutions, int width, int height, int bitDepth)
        {
            foreach (Resolution resolution in resolutions)
            {
                if (resolution.Width == width && resolution.Height == height)
                {
                    resolution.BitDepth = Math.Max(resolution.BitDepth, bitDepth);
                    return;
                }
            }

            resolutions.Add(new Resolution { Width = width, Height = height, BitDepth = bitDepth });
        }
    }
}
