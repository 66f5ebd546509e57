/*
 * Wraps an engraver remote-control library (CameraRemoteCtrl.dll) and a fiducial image matcher
 * (ImageProcessor.dll) behind one object that polls machine status and reacts to machine events.
 * The constructor starts a 100 ms timer and registers HandleRemoteEvent as a native callback. The
 * callback and the timer ticks both write the same static event and state fields. Each tick waits
 * until the link counts as connected, then polls state, interlocks and the next event, and runs
 * EventListener. When an Imaging object is set, EventListener grabs a frame and runs one of the
 * three offset requests, which return the pixel offset through SendFiducialOffset. The public Send
 * and Request methods wrap single native calls, and the job commands are gated on the last polled
 * state.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Timers;
using System.Runtime.CompilerServices;

namespace CameraRegistrationGui
{
    public class UCPComm
    {
        private struct POINT
        {
            private int x;
            private int y;

            public int X
            {
                get { return x; }
                set { x = value; }
            }
            public int Y
            {
                get { return y; }
                set { y = value; }
            }
        }

        /// <summary>
        /// Winapi is the platform default convention (stdcall on 32-bit Windows); the callback
        /// receives one int event code, which HandleRemoteEvent treats as a State value.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate void CallbackRemoteDelegate(int nType);
        private delegate void SetTextCallback();
        /// <summary>
        /// Keeps a managed reference to the delegate handed to native code; a delegate with no
        /// managed reference can be collected while native code still holds its function pointer.
        /// </summary>
        private CallbackRemoteDelegate delRemote;
        /// <summary>
        /// Static, so every instance shares one field; each constructor call replaces it with a new
        /// timer.
        /// </summary>
        private static System.Timers.Timer aTimer;
        // Held while a timer tick runs.
        private static readonly object tickLock = new object();

        /// <summary>
        /// These CameraRemoteCtrl imports use the default calling convention and character set; a
        /// bool return is marshaled as a 4-byte Win32 BOOL.
        /// </summary>
        [DllImport("CameraRemoteCtrl.dll")]
        public static extern bool ShowUCP();

        [DllImport("CameraRemoteCtrl.dll")]
        public static extern bool HideUCP();

        [DllImport("CameraRemoteCtrl.dll")]
        public static extern bool GotPrintJob();

        [DllImport("CameraRemoteCtrl.dll")]
        public static extern int InterlockStatus();

        [DllImport("CameraRemoteCtrl.dll")]
        public static extern bool StartJob();

        [DllImport("CameraRemoteCtrl.dll")]
        public static extern bool StopJob();

        [DllImport("CameraRemoteCtrl.dll")]
        public static extern bool ResumeJob();

        [DllImport("CameraRemoteCtrl.dll")]
        public static extern int MachineState();

        [DllImport("CameraRemoteCtrl.dll")]
        public static extern int MachineBusy();

        [DllImport("CameraRemoteCtrl.dll")]
        public static extern int MachineReady();

        [DllImport("CameraRemoteCtrl.dll")]
        public static extern int RequestJobIndex();

        [DllImport("CameraRemoteCtrl.dll")]
        public static extern bool AutoLocate(bool bOnlyFids);

        [DllImport("CameraRemoteCtrl.dll")]
        public static extern bool NextLocation(int nFidOrder);

        [DllImport("CameraRemoteCtrl.dll")]
        public static extern bool CalibrateCamera(int nTargetNumber);

        [DllImport("CameraRemoteCtrl.dll")]
        public static extern bool SaveCameraCalibration();

        /// <summary>
        /// Takes the two-int pixel offset produced by the image matcher plus the matcher's state
        /// code.
        /// </summary>
        [DllImport("CameraRemoteCtrl.dll")]
        public static extern bool SendFiducialOffset([MarshalAs(UnmanagedType.LPArray)] int[] PixOffset, int nState);

        /// <summary>
        /// Polled once per connected tick; its result overwrites nEvent, including any event the
        /// callback delivered since the last tick.
        /// </summary>
        [DllImport("CameraRemoteCtrl.dll")]
        public static extern int GetEvent();

        /// <summary>
        /// GotoXY always passes axis 0 with a two-element X,Y array.
        /// </summary>
        [DllImport("CameraRemoteCtrl.dll")]
        public static extern bool Goto(int nAxis, [MarshalAs(UnmanagedType.LPArray)] int[] Location);

        [DllImport("CameraRemoteCtrl.dll")]
        public static extern bool GotoTarget(int nTargetNumber);

        [DllImport("CameraRemoteCtrl.dll")]
        public static extern int GetAbortCode();

        [DllImport("CameraRemoteCtrl.dll")]
        public static extern bool UpdateDeviceInfo();

        /// <summary>
        /// Called with FidLocations (eight ints, room for four X,Y pairs as indexed by
        /// FidLocationX/Y) and FidDim (two ints); the ref counts and indices are written back.
        /// </summary>
        [DllImport("CameraRemoteCtrl.dll")]
        public static extern bool GetFidInfo([MarshalAs(UnmanagedType.LPArray)] int[] Locations, ref int nCount, [MarshalAs(UnmanagedType.LPArray)] int[] FidDim, ref int nLight, ref int nJobIndex, ref int nFidType);

        [DllImport("CameraRemoteCtrl.dll")]
        public static extern bool SetFidInfo([MarshalAs(UnmanagedType.LPArray)] int[] Locations, int nCount, int nIllumination, int nFidType);

        [DllImport("CameraRemoteCtrl.dll")]
        public static extern bool SetSystemOffset([MarshalAs(UnmanagedType.LPArray)] int[] SystemOffsetXY);

        [DllImport("CameraRemoteCtrl.dll")]
        public static extern bool GetCarriageLocation([MarshalAs(UnmanagedType.LPArray)] int[] XY);

        [DllImport("CameraRemoteCtrl.dll")]
        public static extern bool GetZHeight(int nZ);

        /// <summary>
        /// All three arrays passed here are two-int X,Y buffers owned by the instance.
        /// </summary>
        [DllImport("CameraRemoteCtrl.dll")]
        public static extern bool GetMachineInfo([MarshalAs(UnmanagedType.LPArray)] int[] CameraOffset, [MarshalAs(UnmanagedType.LPArray)] int[] PixDimen, ref int nJobIndex, ref int nAbortCode, [MarshalAs(UnmanagedType.LPArray)] int[] SystemOffsetXY);

        [DllImport("CameraRemoteCtrl.dll")]
        public static extern void UndoFidAssignment();

        [DllImport("CameraRemoteCtrl.dll")]
        public static extern int ReconnectPipe();

        [DllImport("CameraRemoteCtrl.dll")]
        public static extern void KillPipe();

        [DllImport("CameraRemoteCtrl.dll")]
        public static extern void SetAppName(char[] strApp);

        /// <summary>
        /// The delegate is marshaled as a function pointer; SetRemoteEvents passes delRemote so the
        /// pointer stays backed by a live object.
        /// </summary>
        [DllImport("CameraRemoteCtrl.dll")]
        public static extern void SetRemoteEventsCallback(MulticastDelegate callback);

        /// <summary>
        /// The ImageProcessor imports use Cdecl and Unicode, so the char[] file names go across as
        /// UTF-16 buffers.
        /// </summary>
        [DllImport("ImageProcessor.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool FindFiducialOffset([MarshalAs(UnmanagedType.LPArray)] int[] FidPixOffset, [MarshalAs(UnmanagedType.LPArray)] int[] FidPixLoc, ref uint nState, [MarshalAs(UnmanagedType.LPArray)] char[] strFidName, [MarshalAs(UnmanagedType.LPArray)] char[] strSource, int[] FidDimensions, uint nFidType);

        [DllImport("ImageProcessor.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool MatchFiducialOffset([MarshalAs(UnmanagedType.LPArray)] int[] FidPixOffset, ref uint nState, [MarshalAs(UnmanagedType.LPArray)] char[] strFidName, [MarshalAs(UnmanagedType.LPArray)] char[] strSource, uint nFidType);

        [DllImport("ImageProcessor.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool FastMatchOffset([MarshalAs(UnmanagedType.LPArray)] int[] FidPixOffset, ref uint nState, [MarshalAs(UnmanagedType.LPArray)] char[] strFidName, [MarshalAs(UnmanagedType.LPArray)] char[] strSource, uint nFidType);

        [DllImport("ImageProcessor.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool FindFiducialCenter([MarshalAs(UnmanagedType.LPArray)] int[] FidCenter, [MarshalAs(UnmanagedType.LPArray)] int[] FidDimensions, uint nFidType, [MarshalAs(UnmanagedType.LPArray)] char[] strFidName);

        [DllImport("ImageProcessor.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool GenerateFidTemplate([MarshalAs(UnmanagedType.LPArray)] int[] FidDimensions, [MarshalAs(UnmanagedType.LPArray)] int[] PixDimensions, uint nFidType, [MarshalAs(UnmanagedType.LPArray)] char[] strFidName);

        /// <summary>
        /// Milliseconds since system start, as an int that wraps after about 24.8 days.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
        public static extern int GetTickCount();

        public void SetRemoteEvents()
        {
            // The delegate is stored in the field before registration, so it outlives this call.
            delRemote = new CallbackRemoteDelegate(HandleRemoteEvent);
            SetRemoteEventsCallback(delRemote);

        }
        /// <summary>
        /// The static fields below are shared by all instances and written from the native callback
        /// thread and from timer threads, with no lock except the tick lock.
        /// </summary>
        private static bool m_bPipeConnected = false;
        /// <summary>
        /// Tick counter: after 20 ticks the link is assumed connected, and every tenth tick runs
        /// the device check; ReconnectUcpPipe resets it to 0.
        /// </summary>
        private static int nTimer = 0;
        /// <summary>
        /// Last event code, set by the callback or by GetEvent and cleared back to IDLE at the end
        /// of each EventListener run.
        /// </summary>
        private static int nEvent = (int)State.IDLE;
        private static string strEvent = "None";
        private static string strName = "";
        private static int nJobCount = 0;
        /// <summary>
        /// -1 until GetListofFids or RequestFidInfo fills it from the machine.
        /// </summary>
        private static int m_FidType = -1;
        private static string strFidName = "Fiducial";
        
        private static int[] CarriageXY = new int[2];
        private static int nInterlockStatus = 0;
        /// <summary>
        /// Cached engraver state; Start, Pause, Resume and the Send methods read it instead of
        /// querying the machine.
        /// </summary>
        private static int nMachineState = (int)State.IDLE;
        private static int nMachineBusy = 0;
        private static int nMachineReady = 0;
        /// <summary>
        /// Last state that was not UNKNOWN; RetrievePeriodicStatus uses it when MachineState
        /// reports UNKNOWN.
        /// </summary>
        private int nPrevState = (int)State.INITIAL;
        private Point m_CameraOffset = new Point(1360, -50);
        private Point m_FidCenter = new Point(0, 0);
        /// <summary>
        /// The constructor overrides this to 734 by 830; RequestMachineInfo falls back to it when
        /// the machine reports pixel dimensions out of range.
        /// </summary>
        private Point m_PixDimension = new Point(745, 833);
        private Point m_FidDimension = new Point(100, 100);

        /// <summary>
        /// Two-int X,Y buffers passed to native calls; reused between calls, so their contents are
        /// whatever the last call left.
        /// </summary>
        private int[] Location = new int[2];
        private int[] FidPixOffset = new int[2];
        private int[] PixDim = new int[2];
        private int[] CameraOffsetDim = new int[2];
        private int[] FidDim = new int[2];
        /// <summary>
        /// Four X,Y pairs indexed by m_nFidOrder * 2; a FidOrder of 4 or more throws
        /// IndexOutOfRangeException in FidLocationX/Y.
        /// </summary>
        private int[] FidLocations = new int[8];
        /// <summary>
        /// Passed as an input to FindFiducialOffset and then overwritten with the offset each
        /// offset request found.
        /// </summary>
        public int[] FidPixLocation = new int[2];

        private int[] SystemOffsetXY = new int[2];
        private Point m_SystemOffset = new Point(0, 0);

        private int nPrevEvent;
        /// <summary>
        /// Filled by GetFidInfo and RequestMachineInfo; it forms the per-job template file name
        /// fiducial&lt;index&gt;.bmp.
        /// </summary>
        private int nJobIndex;
        private int nLight = 0;
        private int nZ = 0;
        private int nFidState = 0;
        private int nAbortCode =0;
        private int m_nFidIndex = 0;
        private int m_nFidOrder = 0;
        /// <summary>
        /// Null until CameraImaging is set; while null, EventListener does no frame grabs or offset
        /// requests.
        /// </summary>
        private Imaging imaging  = null;
        
        private bool bDebugMode = false;

        public UCPComm()
        {
            // Elapsed runs on thread-pool threads, so ticks can overlap the caller's thread and
            // each other; tickLock keeps ticks from overlapping each other.
            aTimer = new System.Timers.Timer();
            aTimer.Elapsed += new ElapsedEventHandler(OnRetreiveStatus);
            aTimer.Interval = 100;
            aTimer.Enabled = true;

            // Replaces the 745 by 833 field default before any machine info is read.
            m_PixDimension.X = 734;
            m_PixDimension.Y = 830;

            // Registered after the timer is enabled, so an early tick can run before the callback
            // is in place.
            SetRemoteEvents();
        }
        public void DisableTimer()
        {
            // Stops further ticks of the shared timer; an Elapsed already raised can still run.
            aTimer.Enabled = false;
        }
        public string  sEvent
        {
            get
            {
                return strEvent;
            }
            set
            {
                strEvent = value;
            }
        }
        /// <summary>
        /// Reads and writes the static nEvent, so a value set here can be replaced by the callback
        /// or the next GetEvent poll.
        /// </summary>
        public int Event
        {
            get
            {
                return nEvent;
            }
            set
            {
                nEvent = value;
            }
        }
        public string JobName
        {
            get
            {
                return strName;
            }
        }
        public int TotalJobs
        {
            get
            {
                return nJobCount;
            }
        }
        public int JobIndex
        {
            get
            {
                return nJobIndex;
            }
        }
        public int FidType
        {
            get
            {
                return m_FidType;
            }
            set
            {
                m_FidType = value;
            }
        }
        public string FidName
        {
            get { return strFidName; }
            set { strFidName = value; }
        }
        public int Light
        {
            get
            {
                return nLight;
            }
            set
            {
                nLight = value;
            }
        }
        /// <summary>
        /// Updated on every tenth connected tick after a successful UpdateDeviceInfo, or by
        /// RequestCarriageLocation.
        /// </summary>
        public int CarriageLocationX
        {
            get
            {
                return CarriageXY[0];
            }
        }
        public int CarriageLocationY
        {
            get
            {
                return CarriageXY[1];
            }
        }
        /// <summary>
        /// nZ is never written here, so this stays 0.
        /// </summary>
        public int CarriageLocationZ
        {
            get
            {
                return nZ;
            }
        }
        /// <summary>
        /// True only when the last InterlockStatus poll returned 0; any non-zero code reads as
        /// false.
        /// </summary>
        public bool Interlocks
        {
            get
            {
                if (nInterlockStatus != 0)
                    return false;
                else
                    return true;
            }
        }
        public string strEngraverState
        {
            get
            {
                return GetEngraverStateString();
            }
        }
        public int EngraverState
        {
            get
            {
                return nMachineState;
            }
            set
            {
                nMachineState = value;
            }
        }

        /// <summary>
        /// True only for exactly 1; EventListener also latches it to 1 when the state counts as
        /// busy.
        /// </summary>
        public bool Busy
        {
            get
            {
                if (nMachineBusy != 1)
                    return false;
                else
                    return true;
            }
        }

        /// <summary>
        /// True only for exactly 1; EventListener latches it to 1 while the state is IDLE or
        /// PAUSED.
        /// </summary>
        public bool Ready
        {
            get
            {
                if (nMachineReady != 1)
                    return false;
                else
                    return true;
            }
        }

        public int FidState
        {
            get { return nFidState; }
            set { nFidState = value; }
        }
        public string strAbortCode
        {
            get
            {
                return GetAbortCodeString();
            }
        }
        public bool PipeConnected
        {
            get { return m_bPipeConnected; }
        }
        /// <summary>
        /// Reads the X of the pair selected by FidOrder; for example FidOrder 2 reads element 4,
        /// and FidLocationY reads element 5.
        /// </summary>
        public int FidLocationX
        {
            get
            {
                return FidLocations[m_nFidOrder *2];
            }
            set
            {
                FidLocations[m_nFidOrder * 2] = value;
            }
        }
        public int FidLocationY
        {
            get
            {
                return FidLocations[m_nFidOrder * 2 + 1];
            }
            set
            {
                FidLocations[m_nFidOrder * 2 + 1] = value;
            }
        }
        /// <summary>
        /// Holds the fiducial count from GetListofFids; SetListofFids sends it as the count, and
        /// EventListener uses it as the wrap limit for FidOrder.
        /// </summary>
        public int FidIndex
        {
            get { return m_nFidIndex; }
            set { m_nFidIndex = value; }
        }
        public int FidOrder
        {
            get { return m_nFidOrder; }
            set { m_nFidOrder = value; }
        }
        public Point FidCenter
        {
            get { return m_FidCenter; }
            set { m_FidCenter = value; }
        }
        public Point PixDimension
        {
            get { return m_PixDimension; }
            set { m_PixDimension = value; }
        }
        public Point FidDimension
        {
            get { return m_FidDimension; }
            set { m_FidDimension = value; }
        }
        /// <summary>
        /// Write-only; setting a non-null Imaging turns on the frame grabs in EventListener.
        /// </summary>
        public Imaging CameraImaging
        {
            set { imaging = value; }
        }

        public Point SystemOffset
        {
            get { return m_SystemOffset; }
            set { m_SystemOffset = value; }
        }


        /// <summary>
        /// Runs on whatever thread native code calls it from. A zero event keeps the previous one;
        /// CONNECTED sets the connected flag, which this never clears; REMOTESTOP forces the cached
        /// state to ABORT.
        /// </summary>
        static void HandleRemoteEvent(int nType)
        {
            nEvent = nType != 0 ? (int)nType : nEvent;
            m_bPipeConnected = nEvent == (int)State.CONNECTED ? true : m_bPipeConnected;
            nMachineState = nEvent == (int)State.REMOTESTOP ? (int)State.ABORT : nMachineState;
            if (nEvent != 0)
            {
                Console.Write("Event triggered {0} \n", nEvent);
            }
        }

        /// <summary>
        /// Before the link counts as connected, each tick only checks for connection; afterwards it
        /// polls status and events and handles them.
        /// </summary>
        private void OnRetreiveStatus(Object source, ElapsedEventArgs e)
        {
            // A tick that comes while the last one still runs (a grab and match can take longer
            // than the interval) is skipped, so ticks never run side by side.
            if (!Monitor.TryEnter(tickLock))
                return;
            try
            {
                if (!m_bPipeConnected)
                {
                    // Connected once the current or previous event is CONNECTED, or once nTimer
                    // passes 20: nTimer is 0 on the first tick, so the 22nd tick after start or
                    // reconnect sets the flag, about 2.2 s at 100 ms.
                    m_bPipeConnected = nEvent == (int)State.CONNECTED || nPrevEvent == (int)State.CONNECTED || nTimer > 20 ? true : false;
                }
                else
                {
                    // Order matters: state is polled first, then GetEvent, so EventListener sees
                    // both fresh values.
                    RetrievePeriodicStatus();
                    RetrievePeriodicRequests();
                    EventListener();
                    // Runs when nTimer is a multiple of 10; after a reconnect the counter restarts
                    // at 0 and the increment below makes it 1.
                    if (nTimer % 10 == 0)
                    {
                        // A failed UpdateDeviceInfo is taken as a lost link and triggers a
                        // reconnect; the carriage position is read only when it succeeds.
                        if (!UpdateDeviceInfo())
                        {
                            ReconnectUcpPipe();
                        }
                        else
                        {
                            GetCarriageLocation(CarriageXY);
                        }
                    }
                }
                // Counts every tick, connected or not.
                ++nTimer;
            }
            finally
            {
                // Released in finally, so an exception from a native call or an offset request
                // does not leave later ticks skipped forever.
                Monitor.Exit(tickLock);
            }
        }
        /// <summary>
        /// UNKNOWN is replaced by the last known state: IDLE then UNKNOWN stays IDLE. When the
        /// machine is neither busy nor ready, a non-zero abort code turns the state to ABORT;
        /// nPrevState is saved before that override, so a later UNKNOWN falls back to the pre-abort
        /// state.
        /// </summary>
        private void RetrievePeriodicStatus()
        {
            nMachineState = MachineState();
            nMachineState = nMachineState != (int)State.UNKNOWN ? (int)nMachineState : nPrevState;
            nPrevState = nMachineState;
            nInterlockStatus = InterlockStatus();
            nMachineBusy = (int)MachineBusy();
            nMachineReady = (int)MachineReady();
            if (nMachineBusy == 0 && nMachineReady == 0)
            {
                nAbortCode = GetAbortCode();
                nMachineState = nAbortCode != 0 ? (int)State.ABORT : nMachineState;
            }
        }
        /// <summary>
        /// Saves the event being replaced in nPrevEvent; since EventListener clears nEvent to IDLE,
        /// nPrevEvent is IDLE unless the callback set a new event since the last tick. The tick
        /// ignores the return value.
        /// </summary>
        private int RetrievePeriodicRequests()
        {
            nPrevEvent = nEvent;
            nEvent = GetEvent();
            return nEvent;
        }
        /// <summary>
        /// Acts only while the flag is set, so repeated failures do not reconnect twice. Clearing
        /// the flag sends ticks back to the connection check, and resetting nTimer restarts the
        /// 20-tick grace period.
        /// </summary>
        private void ReconnectUcpPipe()
        {
            if (m_bPipeConnected)
            {
                m_bPipeConnected = false;
                nTimer = 0;
                KillPipe();
                ReconnectPipe();
            }
        }
        public void RequestAbortCode()
        {
            // Refreshes the code read by strAbortCode; the periodic poll only refreshes it when
            // the machine is neither busy nor ready.
            nAbortCode = GetAbortCode();
        }

        public void ShowUCPGui()
        {
            ShowUCP();
        }
        public void HideUCPGui()
        {
            HideUCP();
        }
        /// <summary>
        /// The &amp;&amp; short-circuits, so StartJob is called only when the cached state is IDLE
        /// or PAUSED; otherwise this returns false with no native call.
        /// </summary>
        public bool Start()
        {
            return (nMachineState == (int)State.IDLE || nMachineState == (int)State.PAUSED) && StartJob();
		}
        public bool Pause()
        {
            // Pausing calls StopJob, and only while the cached state is ENGRAVING.
            return nMachineState == (int)State.ENGRAVING && StopJob();
        }
        public bool Resume()
        {
            return nMachineState == (int)State.PAUSED && ResumeJob();
		}
        public int GetJobIndex()
        {
            // The local hides the field, so the machine's job index is returned but nJobIndex is
            // not updated.
            int nJobIndex = RequestJobIndex();
            if (bDebugMode)
            { 			  	
                Console.Write(" job index {0}\n", nJobIndex);
            }
            return nJobIndex;
        }
        /// <summary>
        /// Picks the template file by type: PIXELEDGE and LASMARK use camerafiducial.bmp, others
        /// fiducial&lt;nJobIndex&gt;.bmp, in the directory from GetPELVEBEXDirectory. The return
        /// value comes only from SendFiducialOffset, or is true when nothing is sent.
        /// </summary>
        public bool FindFiducialOffsetRequest(int nFidType, bool bCenterFiducial)
        {
            bool bRetVal = true;
            uint nState = 0;
            int[] FidPixOffset = new int[2];
                CameraUtilities cameraUtilities = new CameraUtilities();
                String strPELVEBEXTop = cameraUtilities.GetPELVEBEXDirectory("ULSILS", null);
                if (nFidType == (int)FiducialType.PIXELEDGE || nFidType == (int)FiducialType.LASMARK)
                {
                    strFidName = strPELVEBEXTop + "camerafiducial.bmp";
                }
                else
                {
                    strFidName = strPELVEBEXTop + "fiducial" + nJobIndex + ".bmp";
                }
                // The template name is copied into the array before the next line changes
                // strFidName.
                char[] strFidNameArray = strFidName.ToCharArray();
                // After this, FidName reads the per-job name even when the camerafiducial template
                // was used.
                strFidName = strPELVEBEXTop + "fiducial" + nJobIndex + ".bmp";
                // snapshot.bmp in the same directory is passed as the source image to search.
                String strFidNameTop = strPELVEBEXTop + "snapshot.bmp";
                char[] strFidNameArrayTop = strFidNameTop.ToCharArray();
                // The search uses the current fiducial dimensions, as set by GetListofFids or
                // RequestFidInfo.
                FidDim[0] = m_FidDimension.X;
                FidDim[1] = m_FidDimension.Y;
                FindFiducialOffset(FidPixOffset, FidPixLocation, ref nState, strFidNameArray, strFidNameArrayTop, FidDim, (uint)nFidType);
                Console.Write("Pix offset {0} {1} {2}\n ", FidPixOffset[0], FidPixOffset[1], nState);
                // Copies the new offset into the public FidPixLocation, replacing the input value
                // passed to the matcher.
                FidPixLocation[0] = FidPixOffset[0];
                FidPixLocation[1] = FidPixOffset[1];
                // The offset is sent, and nFidState updated, only when not just centering and the
                // cached state is not ABORT.
                if (!bCenterFiducial && (EngraverState != (int)State.ABORT))
                {
                    bRetVal = SendFiducialOffset(FidPixOffset, (int)nState);
                    nFidState = (int)nState;
                }
            return bRetVal;
        }
        /// <summary>
        /// Same file choice and send rule as FindFiducialOffsetRequest, but the matcher takes no
        /// dimensions or prior pixel location, and FidName keeps the chosen template name.
        /// </summary>
        public bool MatchFiducialOffsetRequest(int nFidType, bool bCenterFiducial)
        {
            bool bSuccess = true;
            uint nState = 0;
            int[] FidPixOffset = new int[2];
            CameraUtilities cameraUtilities = new CameraUtilities();
            String strPELVEBEXTop = cameraUtilities.GetPELVEBEXDirectory("ULSILS", null);
            if (nFidType == (int)FiducialType.PIXELEDGE || nFidType == (int)FiducialType.LASMARK)
            {
                strFidName = strPELVEBEXTop + "camerafiducial.bmp";
            }
            else
            {
                strFidName = strPELVEBEXTop + "fiducial" + nJobIndex + ".bmp";
            }
            char[] strFidNameArray = strFidName.ToCharArray();
            String strFidNameTop = strPELVEBEXTop + "snapshot.bmp";
            char[] strFidNameArrayTop = strFidNameTop.ToCharArray();
            MatchFiducialOffset(FidPixOffset, ref nState, strFidNameArray, strFidNameArrayTop, (uint)nFidType);
            Console.Write("Match Pix offset {0} {1} {2}\n ", FidPixOffset[0], FidPixOffset[1], nState);
            FidPixLocation[0] = FidPixOffset[0];
            FidPixLocation[1] = FidPixOffset[1];
            if (!bCenterFiducial && (EngraverState != (int)State.ABORT))
            {
                bSuccess = SendFiducialOffset(FidPixOffset, (int)nState);
                nFidState = (int)nState;
            }
            return bSuccess;
        }
        /// <summary>
        /// Unlike the other two offset requests, this writes into the instance buffer FidPixOffset,
        /// always updates nFidState, and does not check for ABORT before sending; EventListener
        /// only calls it when the state is not ABORT.
        /// </summary>
        public bool FastMatchFiducialOffsetRequest(int nFidType, bool bCenterFiducial)
        {
            bool bSuccess = true;
            uint nState = 0;
            CameraUtilities cameraUtilities = new CameraUtilities();
            String strPELVEBEXTop = cameraUtilities.GetPELVEBEXDirectory("ULSILS", null);
            if (nFidType == (int)FiducialType.PIXELEDGE || nFidType == (int)FiducialType.LASMARK)
            {
                strFidName = strPELVEBEXTop + "camerafiducial.bmp";
            }
            else
            {
                strFidName = strPELVEBEXTop + "fiducial" + nJobIndex + ".bmp";
            }
            char[] strFidNameArray = strFidName.ToCharArray();
            String strFidNameTop = strPELVEBEXTop + "snapshot.bmp";
            char[] strFidNameArrayTop = strFidNameTop.ToCharArray();
            FastMatchOffset(FidPixOffset, ref nState, strFidNameArray, strFidNameArrayTop, (uint)nFidType);
            nFidState = (int)nState;
            Console.Write("Fast Match Offsets {0} {1} {2} {3} {4} \n ", FidPixOffset[0], FidPixOffset[1], nState, nJobIndex, nFidType);
            FidPixLocation[0] = FidPixOffset[0];
            FidPixLocation[1] = FidPixOffset[1];
            if (!bCenterFiducial)
            {
                bSuccess = SendFiducialOffset(FidPixOffset, (int)nState);
            }
            return bSuccess;
        }


        /// <summary>
        /// The template file is chosen from the stored m_FidType, while the FidType argument is
        /// what the matcher receives; the result goes to FidCenter even when the call returns
        /// false.
        /// </summary>
        public bool FindCenterOfFiducial(int FidType)
        {
            CameraUtilities cameraUtilities = new CameraUtilities();
            String strPELVEBEXTop = cameraUtilities.GetPELVEBEXDirectory("ULSILS", null);
            if (m_FidType == (int)FiducialType.PIXELEDGE || m_FidType == (int)FiducialType.LASMARK)
            {
                strFidName = strPELVEBEXTop + "camerafiducial.bmp";
            }
            else
            {
                strFidName = strPELVEBEXTop + "fiducial" + nJobIndex + ".bmp";
            }
            char[] strFidNameArray = strFidName.ToCharArray();
            int[] FidCenter = new int[2];
            int[] FidDimensions = new int[2];
            FidDimensions[0] = m_FidDimension.X;
            FidDimensions[1] = m_FidDimension.Y;
            bool bSuccess = FindFiducialCenter(FidCenter, FidDimensions, (uint)FidType, strFidNameArray); 
            m_FidCenter.X = FidCenter[0];
            m_FidCenter.Y = FidCenter[1];
            return bSuccess;
        }
        /// <summary>
        /// Uses the stored fiducial type.
        /// </summary>
        public bool GenterateFiducialTemplate()
        {
            return GenterateFiducialTemplate(FidType);
        }
        /// <summary>
        /// Uses the same file naming as the offset requests, so the file written here is the
        /// template those requests later match against.
        /// </summary>
        public bool GenterateFiducialTemplate(int nFidType)
        {
            CameraUtilities cameraUtilities = new CameraUtilities();
            String strPELVEBEXTop = cameraUtilities.GetPELVEBEXDirectory("ULSILS", null);
            if (nFidType == (int)FiducialType.PIXELEDGE || nFidType == (int)FiducialType.LASMARK)
            {
                strFidName = strPELVEBEXTop + "camerafiducial.bmp";
            }
            else
            {
                strFidName = strPELVEBEXTop + "fiducial" + nJobIndex + ".bmp";
            }
            // The old template is deleted first, so a generation that writes nothing leaves no
            // file under that name rather than a stale one.
            if (System.IO.File.Exists(strFidName))
            {
                System.IO.File.Delete(strFidName);
            }
            char[] strFidNameArray = strFidName.ToCharArray();

            FidDim[0] = m_FidDimension.X;

            FidDim[1] = m_FidDimension.Y;

            // Uses the pixel dimensions as last accepted by RequestMachineInfo, or the constructor
            // default.
            PixDim[0] = PixDimension.X;

            PixDim[1] = PixDimension.Y;

            bool bSuccess = GenerateFidTemplate(FidDim, PixDim, (uint)nFidType, strFidNameArray);
            return bSuccess;
        }
        /// <summary>
        /// Sent only while the cached state is PAUSED or IDLE; otherwise returns false with no
        /// native call. The same gate applies to the next two methods.
        /// </summary>
        public bool SendAutoLocate( bool bOnlyFids )
        {
            return (nMachineState == (int)State.PAUSED || nMachineState == (int)State.IDLE) && AutoLocate(bOnlyFids);
        }

        public bool SendNextLocation(int nFidOrder)
        {
			return (nMachineState == (int)State.PAUSED || nMachineState == (int)State.IDLE) && NextLocation(nFidOrder);
            
        }
        public bool SendCameraCalibration(int nTarget)
        {
			return (nMachineState == (int)State.PAUSED || nMachineState == (int)State.IDLE) && CalibrateCamera(nTarget);
        }
        public bool GetListofFids()
        {
            // 10 and nCount 3 are passed by reference as starting values; whatever the machine
            // writes back replaces them.
            m_FidType = 10;
            
            int  nCount  = 3;
            int nIllumination = 0;
            bool bSuccess = true;
            bSuccess = GetFidInfo(FidLocations, ref nCount, FidDim, ref nIllumination, ref nJobIndex, ref m_FidType);
            Console.Write(" fid dims {0} {1} {2} type {3}\n", FidDim[0], FidDim[1], nJobIndex, m_FidType);
            m_FidDimension.X = FidDim[0];
            m_FidDimension.Y = FidDim[1];
            
            // Resets the walk to the first fiducial and stores the reported count as FidIndex, the
            // wrap limit for FidOrder.
            m_nFidOrder = 0;
            m_nFidIndex = nCount;
            nLight = nIllumination;
            FidType = m_FidType;
            return bSuccess;
        }
        public bool SetListofFids()
        {
            // Out-of-range lighting is set to 0, not clamped to the nearest bound: 150 becomes 0.
            // The corrected value stays in nLight.
            if (Light < 0 || Light > 100)
                Light = 0;
            return SetFidInfo(FidLocations, FidIndex, Light, FidType);
        }
        public bool SendSaveCameraCalibration()
        {
            return SaveCameraCalibration();
        }

        public bool GotoXY(Point XY)
        {
            Location[0] = XY.X;
            Location[1] = XY.Y;
            // Axis 0 with the X,Y pair in the shared Location buffer.
            return Goto(0, Location);
        }
        public bool SendGotoTarget(int nTarget)
        {
            return GotoTarget(nTarget);
        }
        /// <summary>
        /// Nothing is stored unless the call succeeds. Pixel dimensions are accepted only inside
        /// 670..785 for X and 765..880 for Y, both exclusive; otherwise the previous value is kept.
        /// For example, a reported X of 800 keeps 734. The job index, abort code and system offset
        /// are stored as reported.
        /// </summary>
        public bool RequestMachineInfo(ref Point CameraOffset)
        {
            int nJobIndex = 0;
            int nAbortCode = 0;
            bool bSuccess = GetMachineInfo(CameraOffsetDim, PixDim, ref nJobIndex, ref nAbortCode, SystemOffsetXY);
            if (bSuccess)
            {
                CameraOffset.X = CameraOffsetDim[0];
                CameraOffset.Y = CameraOffsetDim[1];
                PixDim[0] = PixDim[0] > 670 && PixDim[0] < 785 ? PixDim[0] : m_PixDimension.X;
                PixDim[1] = PixDim[1] > 765 && PixDim[1] < 880 ? PixDim[1] : m_PixDimension.Y;
                m_PixDimension.X = PixDim[0];
                m_PixDimension.Y= PixDim[1] ;
                this.nJobIndex = nJobIndex;
                this.nAbortCode = nAbortCode;
                m_SystemOffset.X = SystemOffsetXY[0];
                m_SystemOffset.Y = SystemOffsetXY[1];
            }
            return bSuccess;
        }
        /// <summary>
        /// The fiducial count is read into a local and dropped; locations, lighting, job index and
        /// type go straight into fields. The PixDimension line reassigns its own value.
        /// </summary>
        public bool RequestFidInfo()
        {
            int nFidCount = 0;
            bool bSuccess = GetFidInfo(FidLocations, ref nFidCount, FidDim, ref nLight, ref nJobIndex, ref m_FidType);
            PixDimension = m_PixDimension;
            m_FidDimension.X = FidDim[0];
            m_FidDimension.Y = FidDim[1];
            return bSuccess;
        }

        /// <summary>
        /// Lighting and FiducialType are written by the native call; the method then mirrors them
        /// into the fields and copies the job index and pixel and fiducial dimensions out to the
        /// caller.
        /// </summary>
        public bool RequestFidInfo(ref Point PixDimension, ref Point FidDimension, ref int Lighting, ref int JobIndex, ref int FiducialType)
        {
            int nFidCount = 0;
            bool bSuccess = GetFidInfo(FidLocations, ref nFidCount, FidDim, ref Lighting, ref nJobIndex, ref FiducialType);
            PixDimension = m_PixDimension;
            m_FidDimension.X = FidDim[0];
            m_FidDimension.Y = FidDim[1];
            FidDimension = m_FidDimension;
            m_FidType = FiducialType;
            JobIndex = nJobIndex;
            Light = Lighting;
            return bSuccess;
        }
        /// <summary>
        /// Type 11 keeps the stored type: with a stored type of 3, passing 11 sends 3. Any other
        /// value replaces the stored type.
        /// </summary>
        public bool SendFidInfo( int nCount, int Lighting, int nFiducialType)
        {
            m_FidType = nFiducialType == 11 ? m_FidType : nFiducialType;
            nLight = Lighting;
            return SetFidInfo(FidLocations, nCount, Lighting, m_FidType);
        }

        /// <summary>
        /// Sends the offset but does not update the SystemOffset property, which only
        /// RequestMachineInfo refreshes.
        /// </summary>
        public bool SetSystemOffset(Point SystemOffset)
        {
            SystemOffsetXY[0] = SystemOffset.X;
            SystemOffsetXY[1] = SystemOffset.Y;

            Console.Write(" Set system {0} \n", SystemOffsetXY[0]);

            return SetSystemOffset(SystemOffsetXY);
        }
        /// <summary>
        /// Same refresh the tenth tick does, run on demand.
        /// </summary>
        public bool RequestCarriageLocation()
        {
            return GetCarriageLocation(CarriageXY);
        }
        public void UndoFidRelocation()
        {
            UndoFidAssignment();
        }
        public void Disconnect()
        {
            KillPipe();
        }
        public void UpdateDevInfo()
        {
            UpdateDeviceInfo();
        }
        /// <summary>
        /// Names only the eight states checked below; any other value, such as ABORT or LOADED,
        /// gives an empty string.
        /// </summary>
        private string GetEngraverStateString()
        {
            string strState = "";
            if (nMachineState == (int)State.IDLE)
                strState = State.IDLE.ToString();
            else if (nMachineState == (int)State.PAUSED)
                strState = State.PAUSED.ToString();
            else if (nMachineState == (int)State.INITIAL)
                strState = State.INITIAL.ToString();
            else if (nMachineState == (int)State.HOMING)
                strState = State.HOMING.ToString();
            else if (nMachineState == (int)State.MANUALMOTION)
                strState = State.MANUALMOTION.ToString();
            else if (nMachineState == (int)State.ENGRAVING)
                strState = State.ENGRAVING.ToString();
            else if (nMachineState == (int)State.PROCESSJOB)
                strState = State.PROCESSJOB.ToString();
            else if (nMachineState == (int)State.UNKNOWN)
                strState = State.UNKNOWN.ToString();
            return strState;
        }
        /// <summary>
        /// Any code not listed, including values the machine adds later, is reported as the ABORT
        /// state name.
        /// </summary>
        private string GetAbortCodeString()
        {
            string strCode = "";
            if (nAbortCode == (int)Abort.MachineOK)
                strCode = Abort.MachineOK.ToString();
            else if (nAbortCode == (int)Abort.TopDoor)
                strCode = Abort.TopDoor.ToString();
            else if (nAbortCode == (int)Abort.RightDoor)
                strCode = Abort.RightDoor.ToString();
            else if (nAbortCode == (int)Abort.RearDoor)
                strCode = Abort.RearDoor.ToString();
            else if (nAbortCode == (int)Abort.Power)
                strCode = Abort.Power.ToString();
            else if (nAbortCode == (int)Abort.LowBattery)
                strCode = Abort.LowBattery.ToString();
            else if (nAbortCode == (int)Abort.FireAlarm)
                strCode = Abort.FireAlarm.ToString();
            else if (nAbortCode == (int)Abort.Filter)
                strCode = Abort.Filter.ToString();
            else if (nAbortCode == (int)Abort.AirPressureLow)
                strCode = Abort.AirPressureLow.ToString();
            else if (nAbortCode == (int)Abort.AirAssistFault)
                strCode = Abort.AirAssistFault.ToString();
            else
                strCode = State.ABORT.ToString();

            return strCode;
        }

        /// <summary>
        /// The busy and ready flags are taken from the state before this call changes it. A
        /// REMOTESTOP event, or PAUSED while already ABORT, makes the state ABORT; a PAUSED event
        /// while not paused or aborted makes it LOADED.
        /// </summary>
        public void EventListener()
        {
            bool bReady = EngraverState == (int)State.IDLE || EngraverState == (int)State.PAUSED ? true : false;
            bool bPaused = EngraverState == (int)State.PAUSED ? true : false;
            bool bBusy = EngraverState == (int)State.ENGRAVING 
                            || EngraverState == (int)State.MANUALMOTION 
                            || EngraverState == (int) State.PROCESSJOB 
                            || EngraverState == (int)State.ENTERX ? true : false;
            EngraverState = nEvent == (int)State.REMOTESTOP || (nEvent == (int)State.PAUSED &&  EngraverState == (int)State.ABORT) ? (int)State.ABORT : EngraverState;
            // A pause event while not already paused, nor aborted, marks the state LOADED.
            EngraverState = nEvent == (int)State.PAUSED && !bPaused && EngraverState != (int)State.ABORT ? (int)State.LOADED : EngraverState;
            // These only latch to 1; the next RetrievePeriodicStatus poll replaces them with the
            // machine's values.
            nMachineBusy = bBusy ?  1 : nMachineBusy;
            nMachineReady = bReady || bPaused ? 1 : nMachineReady;
            if (imaging != null)
            {
                // An aborted machine is never treated as busy, so no frame grab or offset is sent
                // after an abort.
                bBusy = EngraverState == (int)State.ABORT ? false : bBusy;
                // Event and nEvent read the same static field. The offset request runs only after
                // a successful grab, which is expected to leave the image the matcher reads.
                if (bBusy && Event == (int)State.FASTFINDFIDUCIAL)
                {
                    if (imaging.Grab(false))
                        FastMatchFiducialOffsetRequest(FidType, false);
                }
                else if (bBusy && nEvent == (int)State.LOCATEFIDUCIAL)
                {
                    if (imaging.Grab(false))
                        FindFiducialOffsetRequest(FidType, false);
                }
                else if (bBusy && nEvent == (int)State.LOCATELASMARK)
                {
                    if (imaging.Grab(false))
                        MatchFiducialOffsetRequest(FidType, false);
                }
            }
            if (bBusy || Ready)
            {
                // A LOADED event moves to the next fiducial and wraps at FidIndex: with 3
                // fiducials, FidOrder goes 0, 1, 2, 0.
                if (Event == (int)State.LOADED)
                {
                    FidOrder = FidOrder + 1 < FidIndex ? FidOrder + 1 : 0;
                }
            }
            // Clearing the event makes each event act once; the next tick's GetEvent supplies the
            // next one.
            Event = (int)State.IDLE;
        }
    }
}
