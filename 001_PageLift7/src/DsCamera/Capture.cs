/*
 * Opens a DirectShow video capture device, builds a filter graph for it and takes single RGB24
 * still frames from it as WPF BitmapSource objects. SetupGraph builds the graph: a camera source,
 * an optional effects filter, a video renderer and a sample grabber that is set to call BufferCB.
 * ConfigVideoWindow puts the renderer's window inside a host window and starts the graph running.
 * CaptureImage then requests one frame and waits for BufferCB, which runs on a DirectShow thread,
 * to copy it into m_ipBuffer and signal the event. SetupGraph calls Dispose, which closes the
 * event, so InitPictureReadyEvent must be called after SetupGraph and before CaptureImage.
 */
using System;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using DirectShowLib;
using System.Drawing;
using System.Windows;
using System.Threading;

namespace DsCamera
{
    /// <summary>
    /// The class is both the graph's owner and the sample grabber's callback object, so its own
    /// fields carry each frame from the streaming thread to the caller.
    /// </summary>
    public class Capture : ISampleGrabberCB, IDisposable
    {
        IFilterGraph2 m_FilterGraph = null;
        ManualResetEvent m_EventPictureReady = null;
        /// <summary>
        /// Set by CaptureImage and cleared by BufferCB or by a timed-out request, so at most one
        /// frame is copied for each request.
        /// </summary>
        bool m_WantCaptured = false;
        IMediaControl mediaControl;
        IVideoWindow previewWindow;
        int _currentCameraIndex = 0;
        /// <summary>
        /// _videoWidth, _videoHeight and _stride stay zero until SaveSizeInfo reads a connected
        /// grabber format, and keep their old values if that read fails.
        /// </summary>
        int _videoWidth;
        int _videoHeight;
        int _stride;
        IntPtr _hostWindow = IntPtr.Zero;


        /// <summary>
        /// Returns the current Camera device selected
        /// </summary>
        public int CurrentCameraIndex
        {
            get { return _currentCameraIndex; }
            set { this._currentCameraIndex = value; }
        }
        /// <summary>
        /// Indexes CapturedCameras directly, so it throws when the list is empty or the index is
        /// out of range.
        /// </summary>
        public DsDevice CurrentCamera { get { return CapturedCameras[CurrentCameraIndex]; } }
        private List<DsDevice> _capCameras = new List<DsDevice>();
        public List<DsDevice> CapturedCameras { get { return _capCameras; } set { _capCameras = value; } }


        public int VideoWidth { get { return _videoWidth; } }
        public int VideoHeight { get { return _videoHeight; } }
        public int Stride { get { return _stride; } }
        public IntPtr HostWindow { get { return _hostWindow; } set { _hostWindow = value; } }


        /// <summary>
        /// Unmanaged frame buffer of Math.Abs(Stride) * VideoHeight bytes; it is freed at the start
        /// of the next CaptureImage, on a failed capture, or in CloseInterfaces.
        /// </summary>
        IntPtr m_ipBuffer = IntPtr.Zero;
        // Held while a frame is copied, and while a timed-out request is withdrawn
        readonly object m_BufferLock = new object();


        /// <summary>
        /// Raw memory copy used by BufferCB to move a frame out of the grabber's buffer.
        /// </summary>
        [DllImport("Kernel32.dll", EntryPoint = "RtlMoveMemory")]
        private static extern void CopyMemory(IntPtr Destination, IntPtr Source,
            [MarshalAs(UnmanagedType.U4)]int Length);
        /// <summary>
        /// Frees the GDI bitmap handle that CaptureImage gets from Bitmap.GetHbitmap.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);
    
        /// <summary>
        /// Constructor
        /// </summary>
        public Capture()
        {
            // The camera list is filled at construction, so CapturedCameras can be used before any
            // graph exists.
            GetCameraDevices();
        }
        /// <summary>
        /// Destructor
        /// </summary>
        ~Capture()
        {
            Dispose();
        }


        /// <summary>
        /// Initialize the event object m_EventPictureReady to signal a new image
        /// </summary>
        public void InitPictureReadyEvent()
        {
            m_EventPictureReady = new ManualResetEvent(false);
        }


        /// <summary>
        /// Stop the capture and release unmanaged resources
        /// </summary>
        public void Dispose()
        {
            // Stops and releases the graph and frees the frame buffer before closing the event.
            CloseInterfaces();

            // Release COM objects
            if (m_EventPictureReady != null)
            {
                m_EventPictureReady.Close();
            }
        }


        /// <summary>
        /// Capture a image given the connected video input device
        /// </summary>
        public BitmapSource CaptureImage()
        {
            // Get rid of the old image
            if (m_ipBuffer != IntPtr.Zero)
            {
                // The buffer is reallocated for each capture, so a size change from a later
                // SetupGraph is picked up.
                Marshal.FreeCoTaskMem(m_ipBuffer);
                m_ipBuffer = IntPtr.Zero;
            }

            // Reset Picture Ready Event
            m_EventPictureReady.Reset();

            // Allocate Memory for Buffer image
            m_ipBuffer = Marshal.AllocCoTaskMem(Math.Abs(Stride) * VideoHeight);

            // The event is reset and the buffer allocated before m_WantCaptured is set, so
            // BufferCB never sees a request without a buffer to copy into, and an earlier signal
            // cannot end this wait.
            try
            {
                // Set a flag to wants a snapshot
                m_WantCaptured = true;

                // Wait for the image to be captured
                if (!m_EventPictureReady.WaitOne(10000, false))
                {
                    // The wait is ten seconds. The catch below withdraws the request, frees the
                    // buffer and passes this exception on to the caller.
                    throw new System.Exception("Timeout waiting to get picture");
                }
            }
            catch
            {
                // If error Release Memory for buffer image; a late frame must not copy into it
                lock (m_BufferLock)
                {
                    // Clearing the flag and freeing the buffer under the same lock as BufferCB
                    // means a late frame either finished copying before this point or finds no
                    // request.
                    m_WantCaptured = false;
                    Marshal.FreeCoTaskMem(m_ipBuffer);
                    m_ipBuffer = IntPtr.Zero;
                }
                throw;
            }

            // Wraps the filled buffer without copying it; with 640x480 at 24 bits, Stride is 1920
            // and the buffer is 921600 bytes.
            Bitmap videoImage = new Bitmap(VideoWidth, VideoHeight, Stride,
                System.Drawing.Imaging.PixelFormat.Format24bppRgb, m_ipBuffer);

            // Rotating 180 degrees and then flipping on X amounts to a vertical flip, which turns
            // the bottom-up rows of a DirectShow RGB24 frame the right way up.
            videoImage.RotateFlip(RotateFlipType.Rotate180FlipX);

            IntPtr hBitmap = videoImage.GetHbitmap();
            BitmapSource bitmapSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                 hBitmap, IntPtr.Zero, Int32Rect.Empty,
                 BitmapSizeOptions.FromEmptyOptions());

            // The handle from GetHbitmap belongs to the caller and is only needed until the
            // BitmapSource is built.
            DeleteObject(hBitmap);
            videoImage.Dispose();

            return bitmapSource;
        }


        public void SetupGraph(DsDevice dev, int iWidth, int iHeight, short iBPP, IntPtr handle)
        {
            // Tears down any earlier graph, buffer and event, so a device can be switched by
            // calling this again.
            Dispose();

            int hr;
            ISampleGrabber sampGrabber = null;
            IBaseFilter capFilter = null;
            IPin pCaptureOut = null;
            IPin pRenderIn = null;
            IPin input = null;
            IPin output = null;

            // Get DirectShow interfaces
            m_FilterGraph = new FilterGraph() as IFilterGraph2;

            try
            {
                // Add the video device
                hr = m_FilterGraph.AddSourceFilterForMoniker(dev.Mon, null, dev.Name, out capFilter);
                DsError.ThrowExceptionForHR(hr);

                // A preview pin is used when the device has one; otherwise a SmartTee is inserted
                // on the capture pin and its Capture output is used instead.
                pCaptureOut = DsFindPin.ByCategory(capFilter, PinCategory.Preview, 0);

                // A failure inside GetStillPinFromSplitter is swallowed, and pCaptureOut may then
                // still be null for the Connect calls below.
                if (pCaptureOut == null) GetStillPinFromSplitter(iWidth, iHeight, iBPP, handle, ref hr, capFilter, ref pCaptureOut);
                else SetConfigParms(pCaptureOut, iWidth, iHeight, iBPP, handle);

                // Get the SampleGrabber interface
                sampGrabber = new SampleGrabber() as ISampleGrabber;

                // Configure the sample grabber
                var baseGrabFlt = sampGrabber as IBaseFilter;
                // Sets RGB24 video as the grabber's accepted type and registers this object for
                // BufferCB.
                ConfigureSampleGrabber(sampGrabber);

                // The effects filter is optional: if its class cannot be created or lacks
                // IIPEffect, effectsFilt stays null and the camera is connected straight to the
                // renderer.
                IIPEffect effectsFilt = null;
                try
                {
                    //Create an instance of the filter.
                    Type ipEffect = Type.GetTypeFromCLSID(new Guid("27821d31-ab06-483d-8d9d-9c2b56d76c84"));

                    //Instantiate the IP Effects filter.
                    IBaseFilter ipEffectFilt = (IBaseFilter)Activator.CreateInstance(ipEffect);

                    effectsFilt = ipEffectFilt as IIPEffect;
                    if (effectsFilt != null)
                    {
                        // Instantiate the DisplayModeClass Class.
                        DisplayMode dmClass = new DisplayMode();

                        // The rotation angle comes from a new DisplayMode object and is passed to
                        // the filter before it is connected.
                        effectsFilt.put_IPEffect(dmClass.RotationAngle);

                        input = DsFindPin.ByDirection(ipEffectFilt, PinDirection.Input, 0);
                        output = DsFindPin.ByDirection(ipEffectFilt, PinDirection.Output, 0);

                        // The return value is not checked here, unlike the other AddFilter calls.
                        m_FilterGraph.AddFilter(ipEffectFilt, "PageLift Camera Rotation Filter");
                    }
                }
                catch
                {

                }

                // Add the video renderer to the graph
                IBaseFilter videoRenderer = new VideoRendererDefault() as IBaseFilter;
                hr = m_FilterGraph.AddFilter(videoRenderer, "Renderer");
                DsError.ThrowExceptionForHR(hr);

                pRenderIn = DsFindPin.ByDirection(videoRenderer, PinDirection.Input, 0);
                
                // The grabber is added to the graph but is not named in any Connect call;
                // SaveSizeInfo reads its connected media type afterwards.
                hr = m_FilterGraph.AddFilter(baseGrabFlt, "Base Grabber");
                DsError.ThrowExceptionForHR(hr);

                // Three connection paths are tried in turn: preview or tee output through the
                // effect, then the device's capture-category pin through the effect, then the
                // output straight to the renderer.
                if (effectsFilt == null)
                {
                    // Connect the Video Camera Pin to the Renderer Pin
                    hr = m_FilterGraph.Connect(pCaptureOut, pRenderIn);
                    DsError.ThrowExceptionForHR(hr);
                }
                else
                {
                    try
                    {
                        hr = m_FilterGraph.Connect(pCaptureOut, input);
                        DsError.ThrowExceptionForHR(hr);

                        hr = m_FilterGraph.Connect(output, pRenderIn);
                        DsError.ThrowExceptionForHR(hr);
                    }
                    catch
                    {
                        try
                        {
                            // Second attempt: the capture-category pin of the device is used in
                            // place of pCaptureOut as the effect's input.
                            IPin camerapin = DsFindPin.ByCategory(capFilter, PinCategory.Capture, 0);

                            hr = m_FilterGraph.Connect(camerapin, input);
                            DsError.ThrowExceptionForHR(hr);

                            hr = m_FilterGraph.Connect(output, pRenderIn);
                            DsError.ThrowExceptionForHR(hr);

                            if (camerapin != null)
                            {
                                Marshal.ReleaseComObject(camerapin);
                                camerapin = null;
                            }
                        }
                        catch
                        {
                            // Connect the Video Camera Pin to the Renderer Pin
                            hr = m_FilterGraph.Connect(pCaptureOut, pRenderIn);
                            // Last fallback; a failure here leaves the outer catch, which tears
                            // the graph down and rethrows.
                            DsError.ThrowExceptionForHR(hr);
                        }
                    }
                }

                // Reads the frame size from the grabber; on failure the earlier sizes are kept and
                // no error reaches the caller.
                SaveSizeInfo(sampGrabber);
            }
            catch
            {
                // An invalid device is probably loaded: the half-built graph goes, and the caller
                // is told
                CloseInterfaces();
                throw;
            }
            finally
            {
                // These are local references to pins and the grabber interface; the graph keeps
                // its own references, so releasing them here does not remove the filters.
                if (sampGrabber != null)
                {
                    Marshal.ReleaseComObject(sampGrabber);
                    sampGrabber = null;
                }

                if (pRenderIn != null)
                {
                    Marshal.ReleaseComObject(pRenderIn);
                    pRenderIn = null;
                }
                if (pCaptureOut != null)
                {
                    Marshal.ReleaseComObject(pCaptureOut);
                    pCaptureOut = null;
                }
                if (input != null)
                {
                    Marshal.ReleaseComObject(input);
                    input = null;
                }
                if (output != null)
                {
                    Marshal.ReleaseComObject(output);
                    output = null;
                }
            }
        }


        /// <summary>
        /// Errors here are swallowed, so a failure leaves the graph stopped with no sign to the
        /// caller; the graph is started only in this method.
        /// </summary>
        public void ConfigVideoWindow(IntPtr handle , int left, int top, int width, int height)
        {
            HostWindow = handle;

            try
            {
                previewWindow = m_FilterGraph as IVideoWindow;

                // A non-zero HRESULT from put_Owner ends the method early without running the
                // graph, so no frames reach BufferCB afterwards.
                int hr = previewWindow.put_Owner(handle);

                if (hr != 0)
                    return;

                // Child style makes the video window move with and clip to the host window's area.
                hr = previewWindow.put_WindowStyle(DirectShowLib.WindowStyle.Child | DirectShowLib.WindowStyle.ClipSiblings | DirectShowLib.WindowStyle.ClipChildren);
                DsError.ThrowExceptionForHR(hr);

                hr = previewWindow.SetWindowPosition(left, top, width, height);
                DsError.ThrowExceptionForHR(hr);

                hr = previewWindow.put_Visible(OABool.True);
                DsError.ThrowExceptionForHR(hr);

                mediaControl = m_FilterGraph as IMediaControl;
                // Run starts streaming; from now on each frame reaches BufferCB, which copies one
                // only when a capture is pending.
                mediaControl.Run();
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Connects the device's capture pin to a new SmartTee and returns the tee's Capture output
        /// through pCaptureOut; errors are swallowed, which can leave pCaptureOut null.
        /// </summary>
        private void GetStillPinFromSplitter(int iWidth, int iHeight, short iBPP, IntPtr handle, ref int hr, IBaseFilter capFilter, ref IPin pCaptureOut)
        {
            IPin pRawIn = null;
            IPin pSplitOut = null;
            IBaseFilter iSmartTee = (IBaseFilter)new SmartTee();

            try
            {
                // Get the SmartTee

                hr = m_FilterGraph.AddFilter(iSmartTee, "SmartTee");
                DsError.ThrowExceptionForHR(hr);

                pRawIn = DsFindPin.ByCategory(capFilter, PinCategory.Capture, 0);
                pSplitOut= DsFindPin.ByDirection(iSmartTee, PinDirection.Input, 0);

                hr = m_FilterGraph.Connect(pRawIn, pSplitOut);
                DsError.ThrowExceptionForHR(hr);

                pCaptureOut = DsFindPin.ByName(iSmartTee, "Capture");

                // The sum test lets the call through, and SetConfigParms then requires width times
                // height times bits to be positive before changing anything.
                if ((iHeight + iWidth + iBPP) > 0)
                    SetConfigParms(pRawIn, iWidth, iHeight, iBPP, handle);
            }
            catch
            {
                
            }
            finally
            {
                // Only the local pin and tee references are released; the graph holds its own
                // reference to the tee.
                if (pRawIn != null)
                {
                    Marshal.ReleaseComObject(pRawIn);
                }
                if (pRawIn != pSplitOut)
                {
                    Marshal.ReleaseComObject(pSplitOut);
                }
                if (pRawIn != iSmartTee)
                {
                    Marshal.ReleaseComObject(iSmartTee);
                }

            }
        }

        /// <summary>
        /// Rebuilds CapturedCameras from the system's video input devices, replacing any earlier
        /// list.
        /// </summary>
        public void GetCameraDevices()
        {
            // Get a list of all vidoe devices.
            DsDevice[] devs = DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice);

            CapturedCameras.Clear();

            // Keep only plug-and-play devices with a vendor id in their path.
            foreach (DsDevice device in devs)
            {
                // Device paths are compared in lower case, so a path holding ":PNP:" and "#VID_"
                // in any case passes both tests.
                if (device.DevicePath != null && device.DevicePath.ToLower().Contains(":pnp:"))
                    if (device.DevicePath.ToLower().Contains("#vid_") || device.DevicePath.ToLower().Contains("#ven_"))
                    // Add a camera to the list if there is one.
                    CapturedCameras.Add(device);
            }
        }


        /// <summary>
        /// Reads the format the grabber actually connected with, which may differ from the size
        /// requested in SetupGraph.
        /// </summary>
        private void SaveSizeInfo(ISampleGrabber sampGrabber)
        {
            AMMediaType mediaType = new AMMediaType();

            try
            {
                // Get the media type from the SampleGrabber
                var hr = sampGrabber.GetConnectedMediaType(mediaType);
                DsError.ThrowExceptionForHR(hr);

                // Only a VideoInfo format with a format block can be read as a VideoInfoHeader;
                // any other format ends in the empty catch.
                if ((mediaType.formatType != FormatType.VideoInfo) || (mediaType.formatPtr == IntPtr.Zero))
                {
                    throw new NotSupportedException("Unknown Grabber Media Format");
                }

                // Grab the size info
                var videoInfoHeader = (VideoInfoHeader)Marshal.PtrToStructure(mediaType.formatPtr, typeof(VideoInfoHeader));
                _videoWidth = videoInfoHeader.BmiHeader.Width;
                _videoHeight = videoInfoHeader.BmiHeader.Height;
                // Stride is width times bytes per pixel with no row padding: 640 pixels at 24 bits
                // give 640 * 3 = 1920.
                _stride = _videoWidth * (videoInfoHeader.BmiHeader.BitCount / 8);
            }
            catch
            {
            }

            finally
            {
                // The media type's format block is freed whether or not reading it succeeded.
                DsUtils.FreeAMMediaType(mediaType);
                mediaType = null;
            }
        }

        #region ConfigureSampleGrabber

        /// <summary>
        /// Errors are swallowed, so a grabber that rejects the type or callback is still added to
        /// the graph by SetupGraph.
        /// </summary>
        private void ConfigureSampleGrabber(ISampleGrabber sampGrabber)
        {
            int hr;
            AMMediaType media = new AMMediaType();

            try
            {
                // Only the major type, subtype and format type are set, so the grabber accepts
                // RGB24 video at any size.
                media.majorType = MediaType.Video;
                media.subType = MediaSubType.RGB24;
                media.formatType = FormatType.VideoInfo;

                hr = sampGrabber.SetMediaType(media);

                DsError.ThrowExceptionForHR(hr);

                // The type is freed and nulled once it is set; SetCallback with mode 1 that
                // follows selects BufferCB rather than SampleCB.
                DsUtils.FreeAMMediaType(media);
                media = null;

                // Configure the samplegrabber
                hr = sampGrabber.SetCallback(this, 1);
                DsError.ThrowExceptionForHR(hr);
            }
            catch
            {
                
            }
            finally
            {
                DsUtils.FreeAMMediaType(media);
                media = null;
            }
        }
    
        #endregion

        #region SetConfigParms

        /// <summary>
        /// Changes width, height and bit depth of a pin's current format through IAMStreamConfig;
        /// any failure leaves the pin's format as it was.
        /// </summary>
        private void SetConfigParms(IPin pStill, int iWidth, int iHeight, short iBPP, IntPtr handle)
        {
            int hr;
            AMMediaType media = new AMMediaType();
            VideoInfoHeader v;

            // Get the stream configuration interface of the pin.
            IAMStreamConfig videoStreamConfig = pStill as IAMStreamConfig;

            // A zero or negative value in any of the three skips the change, so passing 0 keeps
            // the device's default format.
            if (iWidth * iHeight * iBPP <= 0) return;
    
            try
            {
                // GetFormat replaces the media type created above with the pin's current one,
                // whose format block is edited below.
                hr = videoStreamConfig.GetFormat(out media);
                DsError.ThrowExceptionForHR(hr);

                // copy out the videoinfoheader
                v = new VideoInfoHeader();
                // The current header is read first so fields other than width, height and bit
                // depth keep their values.
                Marshal.PtrToStructure(media.formatPtr, v);

                // set the width
                v.BmiHeader.Width = iWidth;

                // set the Height
                v.BmiHeader.Height = iHeight;

                // set the bits per pixel
                v.BmiHeader.BitCount = iBPP;

                // The edited header is written back into the same format block before SetFormat
                // sends it to the pin.
                Marshal.StructureToPtr(v, media.formatPtr, false);

                // Set the new format
                hr = videoStreamConfig.SetFormat(media);
                DsError.ThrowExceptionForHR(hr);
            }
            catch
            {
                
            }
            finally
            {
                DsUtils.FreeAMMediaType(media);
                media = null;
            }
        }
    
        #endregion

        /// <summary>
        /// Stops the graph before releasing it, then frees the frame buffer and drops the control
        /// and window interfaces taken from the graph.
        /// </summary>
        void CloseInterfaces()
        {
            try
            {
                if (m_FilterGraph != null)
                {
                    mediaControl = m_FilterGraph as IMediaControl;
                    // StopWhenReady lets the graph finish a pending state change; an error from it
                    // is ignored so teardown goes on.
                    mediaControl.StopWhenReady();
                }
            }
            catch { }

            // Destroy the graph.
            if (m_FilterGraph != null)
            {
                Marshal.ReleaseComObject(m_FilterGraph);
                m_FilterGraph = null;
            }

            // Release image buffer
            if (m_ipBuffer != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(m_ipBuffer);
                m_ipBuffer = IntPtr.Zero;
            }

            if (mediaControl != null)
            {
                Marshal.ReleaseComObject(mediaControl);
                mediaControl = null;
            }

            if (previewWindow != null)
            {
                Marshal.ReleaseComObject(previewWindow);
                previewWindow = null;
            }
        }

        #region ISampleGrabberCB Members

        // This method is meant to be called from the SampleGrabber for
        // each sample.  Since the SampleGrabber also calls the BufferCB
        // callback, we never get called 
        int ISampleGrabberCB.SampleCB(double SampleTime, IMediaSample pSample)
        {
            // The grabber calls this only in callback mode 0; the sample is released without being
            // read.
            Marshal.ReleaseComObject(pSample);
            return 0;
        }

        // This method is meant to be called from the SampleGrabber for
        // each sample if the camera is *not* sending SampleCB samples
        int ISampleGrabberCB.BufferCB(double SampleTime, IntPtr pBuffer, int BufferLen)
        {
            // Test to see if we want this sample
            lock (m_BufferLock)
            {
                // Checked under the lock shared with CaptureImage's timeout path, so a frame is
                // copied only while a request and its buffer are both live.
                if (m_WantCaptured == true)
                {
                    // The flag is cleared before copying, so frames that arrive later are ignored
                    // until the next request.
                    m_WantCaptured = false;

                    // Copies BufferLen bytes into the buffer sized from Stride and VideoHeight;
                    // the two agree when the connected format is the one SaveSizeInfo read.
                    CopyMemory(m_ipBuffer, pBuffer, BufferLen);

                    // Release the thread waiting for this sample
                    m_EventPictureReady.Set();
                }
            }

            return 0;
        }
        #endregion
        /// <summary>
        /// COM interface of the optional effects filter, used in SetupGraph to set its effect
        /// number.
        /// </summary>
        [ComImport, System.Security.SuppressUnmanagedCodeSecurity, Guid("b25792e0-8b51-4404-bacd-98b7267f63f6"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IIPEffect
        {
            /// <summary>
            /// PreserveSig keeps HRESULTs from turning into exceptions; with a void return any
            /// error code is not seen.
            /// </summary>
            [MethodImpl(MethodImplOptions.PreserveSig)]
            void get_IPEffect(out int effectNum);
            [MethodImpl(MethodImplOptions.PreserveSig)]
            void put_IPEffect([In] int effectNum);
        }
    }

}
