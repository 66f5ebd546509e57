/*
 * Builds and runs a DirectShow graph that shows live video from a chosen capture device in a
 * WinForms control, and grabs single frames on request. The constructor checks the device index
 * and name. Only when a control is given does SetupGraph pick a still, preview or smart-tee pin
 * for the sample grabber, send the capture stream to a renderer, record the negotiated frame size
 * and start the graph. SnapShot allocates a buffer, arms a one-frame flag and waits on an event
 * that BufferCB sets after copying a frame into that buffer, so the two share m_WantOne,
 * m_ipBuffer and m_PictureReady across threads. Stop, Pause and Run mirror the graph's reported
 * state into State, and Dispose tears the graph down.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using DirectShowLib;
using System.Runtime.InteropServices;
using System.Threading;

namespace CameraRegistrationGui
{
    /// <summary>
    /// Implements ISampleGrabberCB so the grabber can call back into this object; the callback mode
    /// set in ConfigureSampleGrabber routes each frame to BufferCB.
    /// </summary>
    public class Capture : ISampleGrabberCB, IDisposable
    {
        #region Member variables
        
        /// <summary>
        /// Created by SetupGraph; it stays null when the constructor found no matching device or
        /// got no control, and then Stop, Pause and Run do nothing.
        /// </summary>
        private IFilterGraph2 m_FilterGraph = null;        // Ds.NET
        /// <summary>
        /// Set from the source filter only when that filter offers its own still or preview pin,
        /// and null if the filter lacks the interface. While it is null, SnapShot sends no trigger
        /// and waits for whatever frame the grabber receives next.
        /// </summary>
        private IAMVideoControl m_VidControl = null;    // Ds.NET
        /// <summary>
        /// The output pin that feeds the sample grabber: the device's still or preview pin, or the
        /// smart tee's Preview pin. It is held for the object's lifetime so SnapShot can trigger it
        /// and CloseInterfaces can release it.
        /// </summary>
        private IPin m_pinStill = null;                    // Ds.NET

        /// <summary>
        /// Signalled by BufferCB once a frame has been copied; SnapShot resets it before arming the
        /// request and then waits on it.
        /// </summary>
        private ManualResetEvent m_PictureReady = null;
        /// <summary>
        /// Set by SnapShot and cleared by the first BufferCB call that sees it, so one frame is
        /// copied per request.
        /// </summary>
        private bool m_WantOne = false;

        /// <summary>
        /// Unmanaged frame buffer of |stride| × height bytes allocated by SnapShot; whoever
        /// receives it frees it with Marshal.FreeCoTaskMem, and Imaging does so after copying the
        /// rows.
        /// </summary>
        protected IntPtr m_ipBuffer = IntPtr.Zero;
        /// <summary>
        /// Name of the matched device, or a "No Device" / "No device" marker; Imaging compares this
        /// against the name it asked for.
        /// </summary>
        private string videoDevice = "";
       
		/// <summary>
		/// Width, height and stride are filled by SaveSizeInfo and stay 0 when no graph was built.
		/// </summary>
		private int m_videoWidth = 0;
        private int m_videoHeight = 0;
        private int m_stride = 0;
        /// <summary>
        /// Holds a GraphFilterState value as an int. SetupGraph, Stop, Pause, Run, CloseInterfaces
        /// and Dispose write it, and callers can overwrite it through State.
        /// </summary>
        private int nGraphState = (int)GraphFilterState.Default;
        #endregion

        #region API
        /// <summary>
        /// RtlMoveMemory copies Length bytes between two unmanaged addresses; BufferCB uses it to
        /// move a grabbed frame into m_ipBuffer.
        /// </summary>
        [DllImport("Kernel32.dll", EntryPoint = "RtlMoveMemory")]
        private static extern void CopyMemory(IntPtr Destination, IntPtr Source,
             [MarshalAs(UnmanagedType.U4)] int Length);

        #endregion


        /// <summary>
        /// Exposes nGraphState directly; the setter accepts any int without checking it against
        /// GraphFilterState.
        /// </summary>
        public int State
        {
            get { return nGraphState; }
            set { nGraphState = value;   }
        }

        public string VideoDevice
        {
            get { return this.videoDevice; }
        }

        /// <summary>
        /// Has three outcomes. An index past the device list, or a name mismatch, leaves no graph
        /// and disposes at once. A matching device with a control gets a running graph and the
        /// picture event. A matching device without a control only records its name, which lets
        /// callers probe devices without opening them. Width, height and bits per pixel that are
        /// not positive keep the device's own format.
        /// </summary>
        public Capture(int iDeviceNum, int iWidth, int iHeight, short iBPP, Control hControl, string strDeviceName)
        {
            // Enumerates the video input devices; iDeviceNum indexes this array.
            DsDevice[] devicesVideo = DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice);

            // The length test runs first, so the name lookup only happens for an index in range.
            // For example, with two devices, iDeviceNum 2 gives 3 > 2 and the array is never
            // indexed.
            if ((iDeviceNum + 1 > devicesVideo.Length) || (devicesVideo[iDeviceNum].Name != strDeviceName))
            {
                // failed , no video devices with that number on system
                this.videoDevice = "No Device";
                // Dispose finds no graph and no event here, so it only sets State to Default.
                Dispose();
            }
            else
            {
                if (hControl != null)
                {
                    if (devicesVideo[iDeviceNum].Name == strDeviceName)
                    {    
                            // The graph is built and started before the event exists. This order
                            // holds because BufferCB touches the event only after SnapShot has set
                            // m_WantOne.
                            this.SetupGraph(devicesVideo[iDeviceNum], iWidth, iHeight, iBPP, hControl);
                            m_PictureReady = new ManualResetEvent(false);
                            this.videoDevice = devicesVideo[iDeviceNum].Name;
                     }
                    else
                    {
                        this.videoDevice = "No device";
                    }
                }
                else
                {
                    if (devicesVideo[iDeviceNum].Name == strDeviceName)
                    {
                        this.videoDevice = devicesVideo[iDeviceNum].Name;
                    }
                    else
                    {
                        this.videoDevice = "No device";
                    }
                }
            }
        }

        /// <summary>
        /// Stops and releases the graph first, then closes the picture event. A graph that
        /// CloseInterfaces left stopped moves State to Closed, and anything else moves it to
        /// Default. For example, a running graph that stops within 100 ms goes Run → Stop → Closed.
        /// </summary>
        public void Dispose()
        {
            CloseInterfaces();

            if (m_PictureReady != null)
            {
                m_PictureReady.Close();
            }

            if (nGraphState == (int)GraphFilterState.Stop)
            {
                nGraphState = (int)GraphFilterState.Closed;
            }
            else
            {
                nGraphState = (int)GraphFilterState.Default;
            }
        }
   
         /// <summary>
         /// Runs the full Dispose, including the COM releases, whenever the object is collected.
         /// </summary>
         ~Capture()
         {
             Dispose();
         }
  

        /// <summary>
        /// Capture a still image.  Only supported if you are using a video device, not a file.
        /// </summary>
        /// <returns>A ptr that must be cast to a BitMap</returns>
        public IntPtr SnapShot()
        {
            // Set the flag to ask for a snapshot
            m_PictureReady.Reset();
            // The buffer is sized from SaveSizeInfo's values. At 704 × 480 and 24 bits a pixel the
            // stride is 2112 bytes, so the buffer is 2112 × 480 = 1,013,760 bytes. Ownership
            // passes to the caller on a normal return.
            m_ipBuffer = Marshal.AllocCoTaskMem(Math.Abs(m_stride) * m_videoHeight);
            try
            {
                // The flag is armed before the trigger, so the frame the trigger produces is not
                // ignored by BufferCB.
                m_WantOne = true;

                // Ask the grabber for a new picture
                if (m_VidControl != null)
                {
                    // Trigger mode asks the still pin for one picture. Without a video control,
                    // the grabber's continuous stream supplies the next frame instead.
                    int hr = m_VidControl.SetMode(m_pinStill, VideoControlFlags.Trigger);
                    DsError.ThrowExceptionForHR(hr);
                }

                // Wait for the image
                if (!m_PictureReady.WaitOne(9000, false))
                {
                    // The 9000 ms wait covers both the triggered and the streamed case; on
                    // timeout, the catch below frees the buffer and rethrows this exception.
                    throw new Exception("Timeout waiting to get picture");
                }
            }
            catch
            {
                // Any failure frees the buffer and zeroes the field before rethrowing, so the
                // caller never receives a pointer from a failed request.
                Marshal.FreeCoTaskMem(m_ipBuffer);
                m_ipBuffer = IntPtr.Zero;
                throw;
            }
            return m_ipBuffer;
        }
        // Get the video width 
        public int Width
        {
            get { return m_videoWidth; }
        }

        // Get the video height 
        public int Height
        {
            get { return m_videoHeight; }
        }

        // Get the stride width 
        public int Stride
        {
            get { return m_stride; }
        }



        #region Graph building
        /// <summary>
        /// Wires source → (still or preview pin, or the smart tee's Preview output) → sample
        /// grabber, and the capture stream → default video renderer, then starts the graph. Only
        /// m_FilterGraph, m_pinStill and m_VidControl outlive the call; the finally blocks release
        /// the other interfaces. Any failing HRESULT throws out of the constructor and leaves the
        /// partly built graph in m_FilterGraph.
        /// </summary>
        private void SetupGraph(DsDevice dev, int iWidth, int iHeight, short iBPP, Control hControl)
        {
            int hr;

            ISampleGrabber sampGrabber = null;
            IBaseFilter baseGrabFlt = null;
            IPin pGrabIn = null; // grabber's input pin
            IPin pCaptureOut = null;
            IPin pRendererIn = null;

            // Get the graphbuilder object
            m_FilterGraph = new FilterGraph() as IFilterGraph2;

            try
            {
                // add the video input device
                hr = m_FilterGraph.AddSourceFilterForMoniker(dev.Mon, null, dev.Name, out baseGrabFlt);
                DsError.ThrowExceptionForHR(hr);

                // Find the still pin
                m_pinStill = DsFindPin.ByCategory(baseGrabFlt, PinCategory.Still, 0);

                // Fall back to the preview pin
                if (m_pinStill == null)
                {
                    // When there is no still pin, a preview pin is accepted as the grabber's
                    // source.
                    m_pinStill = DsFindPin.ByCategory(baseGrabFlt, PinCategory.Preview, 0);
                }

                // If there is still no pin, split the capture pin with a smart tee
                if (m_pinStill == null)
                {
                    // need to do it this way.  win cam don't like other filters in between grabber and still pin

                    IPin pin = null;
                    IPin pIn = null;
                    // The tee path leaves m_VidControl null. That selects the grabber-first
                    // connection order below and makes SnapShot skip the trigger.
                    m_VidControl = null;

                    // The smart tee splits the device's capture stream into a Preview output for
                    // the grabber and a Capture output for the renderer.
                    IBaseFilter baseST = (IBaseFilter)new SmartTee();

                    try
                    {
                        hr = m_FilterGraph.AddFilter(baseST, "SmartTee");
                        DsError.ThrowExceptionForHR(hr);

                        pIn = DsFindPin.ByCategory(baseGrabFlt, PinCategory.Capture, 0);

                        pin = DsFindPin.ByDirection(baseST, PinDirection.Input, 0);

                        hr = m_FilterGraph.Connect(pIn, pin);
                        DsError.ThrowExceptionForHR(hr);

                        m_pinStill = DsFindPin.ByName(baseST, "Preview");
                        pCaptureOut = DsFindPin.ByName(baseST, "Capture");

                        // A sum above zero means at least one override was asked for. For example,
                        // 0,0,0 skips the format change, and 704,0,0 changes only the width.
                        if ((iHeight + iWidth + iBPP) > 0)
                        {
                            // In this path the format is applied to the device's capture pin, the
                            // one feeding the tee.
                            SetConfigParms(pIn, iWidth, iHeight, iBPP);
                        }
                    }
                    finally
                    {
                        // Local references are released here, while the tee's Preview and Capture
                        // pins stay held in m_pinStill and pCaptureOut.
                        if (pIn != null)
                        {
                            Marshal.ReleaseComObject(pIn);
                        }
                        if (pIn != pin)
                        {
                            Marshal.ReleaseComObject(pin);
                        }
                        if (pIn != baseST)
                        {
                            Marshal.ReleaseComObject(baseST);
                        }
                    }
                }
                else
                {
                    // The cast yields null when the source filter lacks IAMVideoControl; the
                    // tee-path connection order and untriggered snapshots then apply as well.
                    m_VidControl = baseGrabFlt as IAMVideoControl;

                    // The capture pin goes straight to the renderer, while the still or preview
                    // pin feeds the grabber.
                    pCaptureOut = DsFindPin.ByCategory(baseGrabFlt, PinCategory.Capture, 0);

                    if ((iHeight + iWidth + iBPP) > 0)
                    {
                        // Here the format is set on the pin that feeds the grabber.
                        SetConfigParms(m_pinStill, iWidth, iHeight, iBPP);
                    }
                }

                // Get the SampleGrabber interface
                sampGrabber = new SampleGrabber() as ISampleGrabber;
                IBaseFilter baseGrabber = sampGrabber as IBaseFilter;

                // Configure the sample grabber
                ConfigureSampleGrabber(sampGrabber);

                // Get the input pin from the grabber
                pGrabIn = DsFindPin.ByDirection(baseGrabber, PinDirection.Input, 0);

                // Create the Renderer object
                IBaseFilter baseRend = new VideoRendererDefault() as IBaseFilter;

                // The renderer and grabber must both be added to the graph before Connect can join
                // their pins.
                hr = m_FilterGraph.AddFilter(baseRend, "Renderer");
                DsError.ThrowExceptionForHR(hr);
                pRendererIn = DsFindPin.ByDirection(baseRend, PinDirection.Input, 0);

                // Add the sample grabber into the graph
                hr = m_FilterGraph.AddFilter(baseGrabber, "Ds.NET Grabber");
                DsError.ThrowExceptionForHR(hr);


                // Connect everything together
                // win cam is goofy..  must connect capture and before the still
                if (m_VidControl == null)
                {
                    hr = m_FilterGraph.Connect(m_pinStill, pGrabIn);
                    DsError.ThrowExceptionForHR(hr);

                    hr = m_FilterGraph.Connect(pCaptureOut, pRendererIn);
                    DsError.ThrowExceptionForHR(hr);
                }
                else
                {
                    hr = m_FilterGraph.Connect(pCaptureOut, pRendererIn);
                    DsError.ThrowExceptionForHR(hr);

                    hr = m_FilterGraph.Connect(m_pinStill, pGrabIn);
                    DsError.ThrowExceptionForHR(hr);
                }
                // Learn the video properties
                SaveSizeInfo(sampGrabber);

                // Configure the graph in the base class
                ConfigVideoWindow(hControl);

                // Start the graph
                IMediaControl mediaCtrl = m_FilterGraph as IMediaControl;
               
                FilterState fsCurrent;

                // Polls the current state for up to 10 ms. A stopped or paused graph is run
                // directly; any other reported state is stopped, given up to 500 ms to settle,
                // then run.
                mediaCtrl.GetState(10, out fsCurrent);

                if ((fsCurrent == FilterState.Stopped) || (fsCurrent == FilterState.Paused))
                {
                    hr = mediaCtrl.Run();
                }
                else
                {
                    mediaCtrl.Stop();
                    mediaCtrl.GetState(500, out fsCurrent);
                    hr = mediaCtrl.Run();
                }

                // perhaps another process has control of the camera, grab() only gives a black screen
                if(hr < 0)
                {
                    // A failing Run is recorded as State Stop rather than thrown, so construction
                    // still completes and the caller can see the state.
                    nGraphState = (int)GraphFilterState.Stop;
                }
                else
                {
                    DsError.ThrowExceptionForHR(hr);
                    // A non-negative HRESULT marks the graph as running.
                    nGraphState = (int)GraphFilterState.Run;
                }

            }
            finally
            {
                // These locals are released whether or not setup succeeded; the pins kept in
                // fields are released later in CloseInterfaces.
                if (sampGrabber != null)
                {
                    Marshal.ReleaseComObject(sampGrabber);
                    sampGrabber = null;
                }
                if (pCaptureOut != null)
                {
                    Marshal.ReleaseComObject(pCaptureOut);
                    pCaptureOut = null;
                }
                if (pRendererIn != null)
                {
                    Marshal.ReleaseComObject(pRendererIn);
                    pRendererIn = null;
                }
                if (pGrabIn != null)
                {
                    Marshal.ReleaseComObject(pGrabIn);
                    pGrabIn = null;
                }
            }
        }
        #endregion

        #region Utility
        /// <summary>
        /// Reads the media type the grabber actually negotiated, which can differ from what
        /// SetConfigParms asked for. It therefore has to run after the grabber's input pin is
        /// connected. Width and height come straight from the bitmap header.
        /// </summary>
        private void SaveSizeInfo(ISampleGrabber sampGrabber)
        {
            int hr;

            // Get the media type from the SampleGrabber
            AMMediaType media = new AMMediaType();
            hr = sampGrabber.GetConnectedMediaType(media);
            DsError.ThrowExceptionForHR(hr);

            // The grabber was limited to VideoInfo in ConfigureSampleGrabber, so any other format,
            // or a missing format block, is rejected.
            if ((media.formatType != FormatType.VideoInfo) || (media.formatPtr == IntPtr.Zero))
            {
                throw new NotSupportedException("Unknown Grabber Media Format");
            }

            // Grab the size info
            VideoInfoHeader videoInfoHeader = (VideoInfoHeader)Marshal.PtrToStructure(media.formatPtr, typeof(VideoInfoHeader));
            m_videoWidth = videoInfoHeader.BmiHeader.Width;
            // Stride example for the line below: 641 pixels at 24 bits give 641 × 3 = 1923 bytes;
            // adding 3 gives 1926, and masking with ~3 gives 1924, the next multiple of 4.
            m_videoHeight = videoInfoHeader.BmiHeader.Height;
            // Rows of a DIB are padded to whole 4-byte words.
            m_stride = (m_videoWidth * (videoInfoHeader.BmiHeader.BitCount / 8) + 3) & ~3;

            // Frees the format block that GetConnectedMediaType allocated inside the media type.
            DsUtils.FreeAMMediaType(media);
            media = null;
        }

        /// <summary>
        /// Embeds the graph's video window in the control. The control becomes its owner, and the
        /// window is styled as a clipped child, made visible and sized to the control's client
        /// area.
        /// </summary>
        private void ConfigVideoWindow(Control hControl)
        {
            int hr;
            IVideoWindow videoWindow = m_FilterGraph as IVideoWindow;

            hr = videoWindow.put_Owner(hControl.Handle);
            DsError.ThrowExceptionForHR(hr);

            hr = videoWindow.put_WindowStyle(WindowStyle.Child | WindowStyle.ClipChildren | WindowStyle.ClipSiblings);
            DsError.ThrowExceptionForHR(hr);

            hr = videoWindow.put_Visible(OABool.True);
            DsError.ThrowExceptionForHR(hr);

            Rectangle rc = hControl.ClientRectangle;
            // ClientRectangle starts at 0,0, so Right and Bottom are the client width and height.
            // Nothing in this class resizes the window later.
            hr = videoWindow.SetWindowPosition(0, 0, rc.Right, rc.Bottom);
            DsError.ThrowExceptionForHR(hr);
        }

        /// <summary>
        /// Restricts the grabber to RGB24 video with a VideoInfo format, so each buffer BufferCB
        /// copies holds 3 bytes a pixel; this matches the 24-bit bitmap Imaging builds from it.
        /// </summary>
        private void ConfigureSampleGrabber(ISampleGrabber sampGrabber)
        {
            int hr;
            AMMediaType media = new AMMediaType();
           
            media.majorType = MediaType.Video;
            media.subType = MediaSubType.RGB24;
            media.formatType = FormatType.VideoInfo;

            
            hr = sampGrabber.SetMediaType(media);
            DsError.ThrowExceptionForHR(hr);

            DsUtils.FreeAMMediaType(media);
            media = null;

            // Configure the samplegrabber
            hr = sampGrabber.SetBufferSamples(true);
          
            // With one-shot off, the grabber keeps passing every frame downstream. Callback mode 1
            // sends each frame to BufferCB as a raw buffer rather than to SampleCB.
            hr = sampGrabber.SetOneShot(false);
            hr = sampGrabber.SetCallback(this, 1);
            DsError.ThrowExceptionForHR(hr);
        }

        /// <summary>
        /// Reads the pin's current format, overwrites only the fields given as positive values, and
        /// writes it back. For example, 1280, 0, 0 changes the width alone and keeps the device's
        /// height and bit depth. The pin must expose IAMStreamConfig.
        /// </summary>
        private void SetConfigParms(IPin pStill, int iWidth, int iHeight, short iBPP)
        {
            int hr;
            AMMediaType media;

            // Get the IAMStreamConfig
            IAMStreamConfig videoStreamConfig = pStill as IAMStreamConfig;

            // Read the current format
            hr = videoStreamConfig.GetFormat(out media);
            DsError.ThrowExceptionForHR(hr);
            try
            {
                // Copy the media structure into a managed structure
                VideoInfoHeader v = new VideoInfoHeader();
                // Copies the native VIDEOINFOHEADER into the managed object so its fields can be
                // edited, then written back into the same block.
                Marshal.PtrToStructure(media.formatPtr, v);

                // if overriding the width, set the width
                if (iWidth > 0)
                {
                    v.BmiHeader.Width = iWidth;
                }

                // if overriding the Height, set the Height
                if (iHeight > 0)
                {
                    v.BmiHeader.Height = iHeight;
                }

                // if overriding the bits per pixel
                if (iBPP > 0)
                {
                    v.BmiHeader.BitCount = iBPP;
                }

                // Copy the media structure back
                Marshal.StructureToPtr(v, media.formatPtr, false);

                // Set the new format
                hr = videoStreamConfig.SetFormat(media);
                DsError.ThrowExceptionForHR(hr);
            }
            finally
            {
                // The media type from GetFormat is freed on both paths, including when SetFormat
                // throws.
                DsUtils.FreeAMMediaType(media);
                media = null;
            }
        }
        #endregion


        //making double sure that the filter state is truly in stopped state
        public void Stop()
        {
            // Stop, Pause and Run share one pattern: read the state with a 10 ms wait, ask for the
            // target only if the graph is not already there, wait up to 100 ms, then store
            // whatever state the graph reports. State can therefore still read Run or Pause after
            // Stop if the transition has not finished in time.
            if (m_FilterGraph != null)
            {
                IMediaControl mediaCtrl = (m_FilterGraph as IMediaControl);

                FilterState state;

                mediaCtrl.GetState(10, out state);
                if (state != FilterState.Stopped)
                {
                    // StopWhenReady pauses the graph so filters can queue data, then stops it.
                    mediaCtrl.StopWhenReady();
                    mediaCtrl.GetState(100, out state);
                }

                // Maps Running to Run, Paused to Pause and Stopped to Stop.
                nGraphState = (state == FilterState.Running) ? (int)GraphFilterState.Run : (state == FilterState.Paused ? (int)GraphFilterState.Pause : (int)GraphFilterState.Stop);
            }
        }

        //making double sure that the filter state is truly in paused state
        public void Pause()
        {
            // Same pattern as Stop, asking for Pause.
            if (m_FilterGraph != null)
            {
                IMediaControl mediaCtrl = (m_FilterGraph as IMediaControl);

                FilterState state;
                mediaCtrl.GetState(10, out state);
                if (state != FilterState.Paused)
                {
                    mediaCtrl.Pause();
                    mediaCtrl.GetState(100, out state);
                }

                nGraphState = (state == FilterState.Running) ? (int)GraphFilterState.Run : (state == FilterState.Paused ? (int)GraphFilterState.Pause : (int)GraphFilterState.Stop);
            }
        }

        //making double sure that the filter state is truly in running state
        public void Run()
        {
            // Same pattern, asking for Run; a graph that needs longer than 100 ms to start is
            // recorded as Pause or Stop.
            if (m_FilterGraph != null)
            {
                IMediaControl mediaCtrl = (m_FilterGraph as IMediaControl);

                FilterState state;
                mediaCtrl.GetState(10, out state);
                if (state != FilterState.Running)
                {
                    mediaCtrl.Run();
                    mediaCtrl.GetState(100, out state);
                }

                nGraphState = (state == FilterState.Running) ? (int)GraphFilterState.Run : (state == FilterState.Paused ? (int)GraphFilterState.Pause : (int)GraphFilterState.Stop);
            }
        }

        /// <summary>
        /// Stops a running graph, records Stop once the graph reports stopped, and swallows any
        /// error from that step. It then releases the graph, the video control and the still pin,
        /// nulling each so a repeated call releases nothing. A paused graph is released without a
        /// stop request.
        /// </summary>
        private void CloseInterfaces()
        {
            try
            {
                if (m_FilterGraph != null)
                {
                    IMediaControl mediaCtrl = m_FilterGraph as IMediaControl;

                    // Stop the graph
                    FilterState state;
                    mediaCtrl.GetState(10, out state);

                    try
                    {
                        if (state == FilterState.Running)
                        {
                            mediaCtrl.Stop();
                            mediaCtrl.GetState(100, out state);
                        }
                        if (state == FilterState.Stopped)
                        {
                            nGraphState = (int)GraphFilterState.Stop;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }
            if (m_FilterGraph != null)
            {
                Marshal.ReleaseComObject(m_FilterGraph);
                m_FilterGraph = null;
            }
            if (m_VidControl != null)
            {
                Marshal.ReleaseComObject(m_VidControl);
                m_VidControl = null;
            }
            if (m_pinStill != null)
            {
                Marshal.ReleaseComObject(m_pinStill);
                m_pinStill = null;
            }
        }

        #region ISampleGrabberCB Members

        /// <summary>
        /// Not selected by the callback mode set in ConfigureSampleGrabber; if it is called, it
        /// releases the sample and returns S_OK.
        /// </summary>
        int ISampleGrabberCB.SampleCB(double SampleTime, IMediaSample pSample)
        {
            Marshal.ReleaseComObject(pSample);
            return 0;
        }

        /// <summary>
        /// Called by the grabber for each frame. Outside a SnapShot request it returns at once.
        /// With a request pending, it first clears the flag so later frames are skipped, then
        /// copies BufferLen bytes into m_ipBuffer and releases the waiting SnapShot.
        /// </summary>
        int ISampleGrabberCB.BufferCB(double SampleTime, IntPtr pBuffer, int BufferLen)
        {
            if (m_WantOne)
            {
                m_WantOne = false;

                CopyMemory(m_ipBuffer, pBuffer, BufferLen);

                m_PictureReady.Set();
            }
            return 0;
        }
        #endregion
    }
}
