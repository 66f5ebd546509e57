namespace CameraRegistrationGui
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    /// <summary>
    /// UCP Com.
    /// </summary>
    public class UCPCom
    {
        /// <summary>
        /// Engraver states the form tests EngraverState against.
        /// </summary>
        public enum EngraverStates
        {
            IDLE = State.IDLE,
            INITIALIZING = State.INITIAL
        }

        /// <summary>
        /// Packet headers.
        /// </summary>
        public enum PacketHeader
        {
            SET_FID_INFO
        }

        /// <summary>
        /// Pipe timeout.
        /// </summary>
        private const uint pipetimeout = 40;

        /// <summary>
        /// The m_b pipe connected.
        /// </summary>
        private static bool m_bPipeConnected = false;

        /// <summary>
        /// The n timer.
        /// </summary>
        private static int nTimer = 0;

        /// <summary>
        /// The remote delegate.
        /// </summary>
        private CallbackRemoteDelegate delRemote;

        /// <summary>
        /// a Timer.
        /// </summary>
        private static System.Timers.Timer aTimer;

        /// <summary>
        /// Held while a timer tick runs.
        /// </summary>
        private static readonly object tickLock = new object();

        /// <summary>
        /// The n event.
        /// </summary>
        private static RemoteEvents nEvent = RemoteEvents.NoEvent;

        /// <summary>
        /// The angle of rotation.
        /// </summary>
        private double AngleOfRotation;

        /// <summary>
        /// The previous event.
        /// </summary>
        private RemoteEvents nPrevEvent;

        /// <summary>
        /// The job name.
        /// </summary>
        private static string strName = "";

        /// <summary>
        /// The m_ job index.
        /// </summary>
        private int m_JobIndex;

        /// <summary>
        /// The fiducial type
        /// </summary>
        private static int m_FidType = 0;

        /// <summary>
        /// The fiducial filename
        /// </summary>
        private static string strFidName = "Fiducial";

        /// <summary>
        /// The m_ light.
        /// </summary>
        private int m_Light;

        /// <summary>
        /// The carriage xy.
        /// </summary>
        private static int[] CarriageXY = new int[2];

        /// <summary>
        /// The n z.
        /// </summary>
        private int nZ;

        /// <summary>
        /// The interlock status.
        /// </summary>
        private static int nInterlockStatus = 0;

        /// <summary>
        /// The engraver machine state.
        /// </summary>
        private static int nMachineState = 0;

        /// <summary>
        /// The n machine busy.
        /// </summary>
        private static int nMachineBusy = 0;

        /// <summary>
        /// The n machine ready.
        /// </summary>
        private static int nMachineReady = 0;

        /// <summary>
        /// The n fid capture state.
        /// </summary>
        private int nFidCaptureState;

        /// <summary>
        /// Abort code
        /// </summary>
        private int nAbortCode;

        /// <summary>
        /// The n prev state.
        /// </summary>
        private int nPrevState = (int)State.INITIAL;

        /// <summary>
        /// The m_ n fid order.
        /// </summary>
        private int m_nFidOrder;

        /// <summary>
        /// The m_ n fid count.
        /// </summary>
        private int m_nFidCount;

        /// <summary>
        /// The target location xy.
        /// </summary>
        private int[] TargetLocationXY = new int[2];

        /// <summary>
        /// The fid params.
        /// </summary>
        private int[] FidParams = new int[4];

        /// <summary>
        /// The pix dim xy.
        /// </summary>
        private int[] PixDimXY = new int[2];

        /// <summary>
        /// The camera offset xy.
        /// </summary>
        private int[] CameraOffsetXY = new int[2];

        /// <summary>
        /// The system offset xy.
        /// </summary>
        private int[] SystemOffsetXY = new int[2];

        /// <summary>
        /// The fid dim xy.
        /// </summary>
        private int[] FidDimXY = new int[2];

        /// <summary>
        /// The reference fid locations.
        /// </summary>
        private int[] ReferenceFidLocations = new int[8];

        /// <summary>
        /// The found fid locations.
        /// </summary>
        private int[] FoundFidLocations = new int[8];

        /// <summary>
        /// The m_ pix dimension.
        /// </summary>
        private Point m_PixDimension = new Point(745, 833);

        /// <summary>
        /// The m_ fid dimension.
        /// </summary>
        private Point m_FidDimension = new Point(100, 100);

        /// <summary>
        /// The m_ camera offset.
        /// </summary>
        private Point m_CameraOffset = new Point(1360, -50);

        /// <summary>
        /// The xy off.
        /// </summary>
        private Point XYOff = new Point(0, 0);

        /// <summary>
        /// The imaging.
        /// </summary>
        private Imaging imaging; 

        /// <summary>
        /// Initializes a new instance of the <see cref="UCPCom"/> class.
        /// </summary>
        public UCPCom()
        {
            //// set up a timer to update machine info
            aTimer = new System.Timers.Timer();
            aTimer.Elapsed += this.OnRetreiveStatus;

            // Set the Interval to 100 milliseconds.
            aTimer.Interval = 100;
            aTimer.Enabled = true;
            this.m_PixDimension.X = 734;
            this.m_PixDimension.Y = 830;
            this.SetRemoteEvents();
        }

        /// <summary>
        /// Disables the timer.
        /// </summary>
        public void DisableTimer()
        {
           aTimer.Enabled = false;
        }

        // dlls

        //// DLL set up
        [DllImport("CameraRemoteCtrl.dll", EntryPoint = "ShowUCP")]
        public static extern bool ShowUCP();

        [DllImport("CameraRemoteCtrl.dll", EntryPoint = "HideUCP")]
        public static extern bool HideUCP();

        [DllImport("CameraRemoteCtrl.dll", EntryPoint = "GotPrintJob")]
        public static extern bool GotPrintJob();

        [DllImport("CameraRemoteCtrl.dll", EntryPoint = "StartJob")]
        public static extern bool StartJob();
        
        [DllImport("CameraRemoteCtrl.dll", EntryPoint = "StopJob")]
        public static extern bool StopJob();

        [DllImport("CameraRemoteCtrl.dll", EntryPoint = "ResumeJob")]
        public static extern bool ResumeJob();

        [DllImport("CameraRemoteCtrl.dll", EntryPoint = "SaveCameraCalibration")]
        public static extern bool SaveCameraCalibration();

        [DllImport("CameraRemoteCtrl.dll", EntryPoint = "UpdateDeviceInfo")]
        public static extern bool UpdateDeviceInfo();

        [DllImport("CameraRemoteCtrl.dll", EntryPoint = "UndoFidAssignment")]
        public static extern void UndoFidAssignment();

        [DllImport("CameraRemoteCtrl.dll", EntryPoint = "KillPipe")]
        public static extern void KillPipe();

        [DllImport("CameraRemoteCtrl.dll", EntryPoint = "SetAppName")]
        public static extern void SetAppName(char[] strApp);

        [DllImport("CameraRemoteCtrl.dll", EntryPoint = "AutoLocate")] 
        public static extern bool AutoLocate(bool bOnlyFids);

        [DllImport("CameraRemoteCtrl.dll", EntryPoint = "NextLocation")] 
        public static extern bool NextLocation(int nFidOrder);
        
        [DllImport("CameraRemoteCtrl.dll", EntryPoint = "CalibrateCamera")]
        public static extern bool CalibrateCamera(int nTargetNumber);

        [DllImport("CameraRemoteCtrl.dll", EntryPoint = "ReconnectPipe")]
        public static extern int ReconnectPipe();

        [DllImport("CameraRemoteCtrl.dll", EntryPoint = "InterlockStatus")]
        public static extern int InterlockStatus();

        [DllImport("CameraRemoteCtrl.dll", EntryPoint = "MachineState")]
        public static extern int MachineState();

        [DllImport("CameraRemoteCtrl.dll", EntryPoint = "MachineBusy")]
        public static extern int MachineBusy();

        [DllImport("CameraRemoteCtrl.dll", EntryPoint = "MachineReady")]
        public static extern int MachineReady();

        [DllImport("CameraRemoteCtrl.dll", EntryPoint = "RequestJobIndex")]
        public static extern int RequestJobIndex();

        [DllImport("CameraRemoteCtrl.dll", EntryPoint = "GetEvent")]
        public static extern int GetEvent();

        [DllImport("CameraRemoteCtrl.dll", EntryPoint = "GetAbortCode")]
        public static extern int GetAbortCode();

        [DllImport("CameraRemoteCtrl.dll", EntryPoint = "GetCarriageLocation")]
        public static extern bool GetCarriageLocation([MarshalAs(UnmanagedType.LPArray)] int[] XY);

        [DllImport("CameraRemoteCtrl.dll", EntryPoint = "SendFiducialOffset")]
        public static extern bool SendFiducialOffset([MarshalAs(UnmanagedType.LPArray)] int[] PixOffset, int nState, double dAngle);

        [DllImport("CameraRemoteCtrl.dll", EntryPoint = "Goto")]
        public static extern bool Goto([MarshalAs(UnmanagedType.LPArray)] int[] Location, int nAxis);

        [DllImport("CameraRemoteCtrl.dll", EntryPoint = "GotoTarget")]
        public static extern bool GotoTarget(int nTargetNumber);

        [DllImport("CameraRemoteCtrl.dll", EntryPoint = "GetRegInfo")]
        public static extern bool GetRegInfo([MarshalAs(UnmanagedType.LPArray)] int[] ReferenceLocations, [MarshalAs(UnmanagedType.LPArray)] int[] FoundLocations, [MarshalAs(UnmanagedType.LPArray)] int[] FidDimen, [MarshalAs(UnmanagedType.LPArray)] int[] SystemOffsetXY, ref int nLight, ref int nJobIndex, ref int nFidType, ref int nCount);

        [DllImport("CameraRemoteCtrl.dll", EntryPoint = "SetFidInfo")]
        public static extern bool SetFidInfo([MarshalAs(UnmanagedType.LPArray)] int[] ReferenceLocations, [MarshalAs(UnmanagedType.LPArray)] int[] FoundLocations, [MarshalAs(UnmanagedType.LPArray)] int[] ProcessOffsetXY, int nLocationCount, int nIllumination, int nFidType);
        
        [DllImport("CameraRemoteCtrl.dll", EntryPoint = "GetMachineInfo")]
        public static extern bool GetMachineInfo([MarshalAs(UnmanagedType.LPArray)] int[] CameraOffset, [MarshalAs(UnmanagedType.LPArray)] int[] PixDimen, ref int nAbortCode);

        [DllImport("ImageProcessor.dll", EntryPoint = "FindFiducial", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool FindFiducial([MarshalAs(UnmanagedType.LPArray)] char[] szTargetFile, [MarshalAs(UnmanagedType.LPArray)] char[] szFileSource, [MarshalAs(UnmanagedType.LPArray)] int[] FidPixOffset, [MarshalAs(UnmanagedType.LPArray)] int[] FidDimension, [MarshalAs(UnmanagedType.LPArray)] int[] PixDimension, int nFidType);

        [DllImport("ImageProcessor.dll", EntryPoint = "MatchFiducial", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool MatchFiducial([MarshalAs(UnmanagedType.LPArray)] char[] szTargetFile, [MarshalAs(UnmanagedType.LPArray)] char[] szFileSource, [MarshalAs(UnmanagedType.LPArray)] int[] FidPixOffset);

        [DllImport("ImageProcessor.dll", EntryPoint = "FastMatch", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool FastMatch([MarshalAs(UnmanagedType.LPArray)] char[] szTargetFile, [MarshalAs(UnmanagedType.LPArray)] char[] szFileSource, [MarshalAs(UnmanagedType.LPArray)] int[] FidPixOffset);

        [DllImport("ImageProcessor.dll", EntryPoint = "GenerateFidTemplate", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool GenerateFidTemplate([MarshalAs(UnmanagedType.LPArray)] char[] szTargetFile, [MarshalAs(UnmanagedType.LPArray)] char[] szFileSource, [MarshalAs(UnmanagedType.LPArray)] int[] FidDimension, [MarshalAs(UnmanagedType.LPArray)] int[] PixDimension, int nFidType);

        [DllImport("kernel32.dll", EntryPoint = "GetTickCount", ExactSpelling = true, CharSet = CharSet.Auto)]
        public static extern int GetTickCount();

        /// <summary>
        /// The callback remote delegate.
        /// </summary>
        /// <param name="nType">
        /// Event type to set.
        /// </param>
        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate void CallbackRemoteDelegate(RemoteEvents nType);

        /// <summary>
        /// The delegate set text callback.
        /// </summary>
        private delegate void SetTextCallback();

        /// <summary>
        /// The set remote events callback.
        /// </summary>
        /// <param name="callback">
        /// The callback.
        /// </param>
        [DllImport("CameraRemoteCtrl.dll", EntryPoint = "SetRemoteEventsCallback")]
        public static extern void SetRemoteEventsCallback(MulticastDelegate callback);

        /// <summary>
        /// Sets the remote events callback.
        /// </summary>
        public void SetRemoteEvents()
        {
            delRemote = HandleRemoteEvent;
            SetRemoteEventsCallback(delRemote);
        }

        /// <summary>
        /// The handle remote event.
        /// </summary>
        /// <param name="nType">
        /// The n type.
        /// </param>
        private static void HandleRemoteEvent(RemoteEvents nType)
        {
            // A NoEvent callback keeps the last pending event instead of clearing it, so an
            // unhandled event survives until EventListener resets it.
            nEvent = nType != RemoteEvents.NoEvent ? nType : nEvent;
            // The connected flag is only ever raised here; it is lowered only by ReconnectUcpPipe.
            m_bPipeConnected = nEvent == RemoteEvents.PipeConnected || m_bPipeConnected;

            // A JobAbort callback forces the shared state to ABORT at once, before the next poll
            // reads the machine state again.
            nMachineState = nEvent == RemoteEvents.JobAbort ? (int)State.ABORT : nMachineState;
         
            if (RemoteEvents.NoEvent != nEvent)
            {
                Console.Write("Event triggered {0} \n", nEvent);
            }
        }

        /// <summary>
        /// Handle the timer event.
        /// </summary>
        /// <param name="source">
        /// The source.
        /// </param>
        /// <param name="e">
        /// Event args.
        /// </param>
        private void OnRetreiveStatus(object source, System.Timers.ElapsedEventArgs e)
        {
            // A tick that comes while the last one still runs (a grab and match can take longer
            // than the interval) is skipped, so ticks never run side by side.
            if (!System.Threading.Monitor.TryEnter(tickLock))
            {
                return;
            }

            try
            {
                if (!m_bPipeConnected)
                {
                    // While disconnected the tick counter still runs, so after more than pipetimeout
                    // ticks (40 ticks of 100 ms, about 4 seconds) the pipe is treated as connected
                    // even without a PipeConnected event.
                    m_bPipeConnected = Event == RemoteEvents.PipeConnected || nPrevEvent == RemoteEvents.PipeConnected || nTimer > pipetimeout;
                }
                else
                {
                    // Status is read before events so that EventListener decides on this tick's
                    // machine state, busy and ready flags.
                    this.RetrievePeriodicStatus();
                    this.RetrievePeriodicRequests();
                    this.EventListener();
                    // Device info and carriage position are refreshed on every tenth tick only, about
                    // once a second at the 100 ms interval.
                    if (nTimer % 10 == 0)
                    {
                        // A failed device info update is the only trigger for dropping and rebuilding
                        // the pipe.
                        if (!UpdateDeviceInfo())
                        {
                            this.ReconnectUcpPipe();
                        }
                        else
                        {
                            GetCarriageLocation(CarriageXY);
                        }
                    }
                }

                // nTimer is shared by the connect timeout and the once-per-ten-ticks refresh;
                // ReconnectUcpPipe sets it back to zero.
                nTimer++;
            }
            finally
            {
                System.Threading.Monitor.Exit(tickLock);
            }
        }

        /// <summary>
        /// The retrieve periodic status.
        /// </summary>
        private void RetrievePeriodicStatus()
        { 
            nMachineState = MachineState();
            // State 14 from the machine is replaced with the last state that was kept, so it never
            // reaches the rest of the class.
            nMachineState = nMachineState == (int)State.UNKNOWN ? nPrevState : nMachineState;
            nPrevState = nMachineState;
            nInterlockStatus = UCPCom.InterlockStatus();
            nMachineBusy = MachineBusy();
            nMachineReady = MachineReady();
            // The abort code is read only when the machine reports neither busy nor ready; a
            // nonzero code then overrides the state with ABORT.
            if (nMachineBusy == 0 && nMachineReady == 0)
            {
                nAbortCode = GetAbortCode();
                nMachineState = nAbortCode != 0 ? (int)State.ABORT : nMachineState;
             }

            Console.Write(" Whats the state {0}\n", nMachineState);
        }

        /// <summary>
        /// The retreive periodic requests.
        /// </summary>
        /// <returns>
        /// Current event.
        /// </returns>
        private RemoteEvents RetrievePeriodicRequests()
        {
            // The previous event is saved before the new one is read so the connect check can
            // still see a PipeConnected event that has already been overwritten.
            this.nPrevEvent = this.Event;
            //// check for events first
                this.Event = (RemoteEvents)GetEvent();

            return this.Event;
        }

        /// <summary>
        /// Reconnect the pipe.
        /// </summary>
        private void ReconnectUcpPipe()
        {
            // The guard makes repeated failures harmless: once the flag is false, no further kill
            // or reconnect is sent until the connect check raises it again.
            if (m_bPipeConnected)
            {
                m_bPipeConnected = false;
                // Setting the counter to zero restarts the connect timeout.
                nTimer = 0;
                UCPCom.KillPipe();
                UCPCom.ReconnectPipe();
            }
        }

        /// <summary>
        /// The event.
        /// </summary>
        public RemoteEvents Event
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

        /// <summary>
        /// Gets a value indicating whether pipe connected.
        /// </summary>
        public bool PipeConnected
        {
            get
            {
                return m_bPipeConnected;
            }
        }

        /// <summary>
        /// Gets the job name.
        /// </summary>
        public string JobName
        {
            get
            {
                return strName;
            }
        }

        /// <summary>
        /// Gets the job index.
        /// </summary>
        public int JobIndex
        {
            get { return this.m_JobIndex; }
        }

        /// <summary>
        /// Gets or sets the fid type.
        /// </summary>
        public int FidType
        {
            get { return m_FidType; }
            set{m_FidType = value;}
        }

        /// <summary>
        /// Gets or sets the name of the fid file.
        /// </summary>
        /// <value>The name of the fid.</value>
        public string FidName
        {
            get { return strFidName; }
            set{strFidName = value;}
        }

        /// <summary>
        /// Gets or sets the light.
        /// </summary>
        public int Light
        {
            get
            {
                return m_Light;
            }

            set
            {
                m_Light = value;
            }
        }

        /// <summary>
        /// Gets the carriage location x.
        /// </summary>
        public int CarriageLocationX
        {
            get { return UCPCom.CarriageXY[0]; }
        }

        /// <summary>
        /// Gets the carriage location y.
        /// </summary>
        public int CarriageLocationY
        {
            get { return UCPCom.CarriageXY[1]; }
        }

        /// <summary>
        /// Gets the carriage location z.
        /// </summary>
        public int CarriageLocationZ
        {
            get { return this.nZ; }
        }

        /// <summary>
        /// Gets the interlock status.
        /// True if they are OK
        /// </summary>
        public bool Interlocks
        {
            get
            {
                if (nInterlockStatus == 0)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Gets the str engraver state.
        /// </summary>
        public string strEngraverState
        {
            get { return this.GetEngraverStateString(); }
        }

        /// <summary>
        /// Gets or sets the engraver state.
        /// </summary>
        public int EngraverState
        {
            get { return UCPCom.nMachineState; }
            set{nMachineState = value;}
           
        }

        /// <summary>
        /// Gets a value indicating whether engraver is Busy.
        /// </summary>
        public bool Busy
        {
            get
            {
                if (nMachineBusy == 1)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether engraver is ready.
        /// </summary>
        public bool Ready
        {
            get
            {
                if (nMachineReady == 1)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Gets or sets the fid capture state.
        /// </summary>
        public int FidCaptureState
        {
            get { return this.nFidCaptureState; }
            set { this.nFidCaptureState = value; }
        }

        /// <summary>
        /// Gets the abort error code.
        /// </summary>
        public string strAbortCode
        {
            get { return this.GetAbortCodeString(); }
        }

        /// <summary>
        /// Gets or sets the fid order.
        /// </summary>
        public int FidOrder
        {
            get { return this.m_nFidOrder; }
            set { this.m_nFidOrder = value; }
        }

        /// <summary>
        /// Gets or sets the fid count.
        /// </summary>
        public int FidCount
        {
            get { return this.m_nFidCount; }
            set { this.m_nFidCount = value; }
        }

        /// <summary>
        /// Gets or sets the reference fid location x.
        /// </summary>
        public int ReferenceFidLocationX
        {
            get
            {
                // Locations are stored as X,Y pairs, so fid order n uses indices 2n and 2n+1; with
                // 8 slots the order must stay between 0 and 3.
                return this.ReferenceFidLocations[this.m_nFidOrder * 2];
            }

            set
            {
                this.ReferenceFidLocations[this.m_nFidOrder * 2] = value;
            }
        }

        /// <summary>
        /// Gets or sets the reference fid location y.
        /// </summary>
        public int ReferenceFidLocationY
        {
            get
            {
                return this.ReferenceFidLocations[(this.m_nFidOrder * 2) + 1];
            }

            set
            {
                this.ReferenceFidLocations[(this.m_nFidOrder * 2) + 1] = value;
            }
        }

        /// <summary>
        /// Gets the previous reference fid location x.
        /// </summary>
        public int PreviousReferenceLocationX
        {
            get
            {
                // At order 0 the previous fid wraps to the last one in the list, index 2 *
                // (FidCount - 1); this expects FidCount to be at least 1.
                if (this.m_nFidOrder > 0)
                {
                    return this.ReferenceFidLocations[(this.m_nFidOrder - 1) * 2];
                }

                return this.ReferenceFidLocations[((this.m_nFidCount - 1) * 2)];
            }
        }

        /// <summary>
        /// Gets the previous reference fid location y.
        /// </summary>
        public int PreviousReferenceLocationY
        {
            get
            {
                if (this.m_nFidOrder > 0)
                {
                    return this.ReferenceFidLocations[((this.m_nFidOrder - 1) * 2) + 1];
                }

                return this.ReferenceFidLocations[((this.m_nFidCount - 1) * 2) + 1];
            }
        }

        /// <summary>
        /// Gets or sets the found fid location x.
        /// </summary>
        public int FoundFidLocationX
        {
            get
            {
                return this.FoundFidLocations[this.m_nFidOrder * 2];
            }

            set
            {
                this.FoundFidLocations[this.m_nFidOrder * 2] = value;
            }
        }

        /// <summary>
        /// Gets or sets the found fid location y.
        /// </summary>
        public int FoundFidLocationY
        {
            get
            {
                return this.FoundFidLocations[(this.m_nFidOrder * 2) + 1];
            }

            set
            {
                this.FoundFidLocations[(this.m_nFidOrder * 2) + 1] = value;
            }
        }

        /// <summary>
        /// Gets the previous found location x.
        /// </summary>
        public int PreviousFoundLocationX
        {
            get
            {
                if (this.m_nFidOrder > 0)
                {
                    return this.FoundFidLocations[(this.m_nFidOrder - 1) * 2];
                }

                return this.FoundFidLocations[((this.m_nFidCount - 1) * 2)];
            }
        }

        /// <summary>
        /// Gets the previous found location y.
        /// </summary>
        public int PreviousFoundLocationY
        {
            get
            {
                if (this.m_nFidOrder > 0)
                {
                    return this.FoundFidLocations[((this.m_nFidOrder - 1) * 2) + 1];
                }

                return this.FoundFidLocations[((this.m_nFidCount - 1) * 2) + 1];
            }
        }

        /// <summary>
        /// Sets the imaging.
        /// </summary>
        public Imaging CameraImaging
        {
            set { imaging = value; }
        }

        /// <summary>
        /// Gets or sets the pix dimension.
        /// </summary>
        public Point PixDimension
        {
            get
            {
                return this.m_PixDimension;
            }

            set
            {
                this.m_PixDimension = value;
            }
        }

        /// <summary>
        /// Gets or sets the fid dimension.
        /// </summary>
        public Point FidDimension
        {
            get
            {
                return this.m_FidDimension;
            }

            set
            {
                this.m_FidDimension = value;
            }
        }

        /// <summary>
        /// Gets or sets the camera offset.
        /// </summary>
        public Point CameraOffset
        {
            get
            {
                return this.m_CameraOffset;
            }

            set
            {
                this.m_CameraOffset = value;
            }
        }

        /// <summary>
        /// Gets or sets the system offset.
        /// </summary>
        public Point SystemOffset
        {
            get
            {
                return new Point(this.SystemOffsetXY[0], this.SystemOffsetXY[1]);
            }

            set
            {
                this.SystemOffsetXY[0] = value.X;
                this.SystemOffsetXY[1] = value.Y;
            }
        }

        /// <summary>
        /// Gets or sets the fid offset.
        /// </summary>
        public Point FidOffset
        {
            get
            {
                return this.XYOff;
            }

            set
            {
                this.XYOff = value;
            }
        }

        /// <summary>
        /// The request abort code.
        /// </summary>
        public void RequestAbortCode()
        {
            this.nAbortCode = GetAbortCode();
        }

        /// <summary>
        /// The show ucp gui.
        /// </summary>
        public void ShowUCPGui()
        {
            UCPCom.ShowUCP();
        }

        /// <summary>
        /// The hide ucp gui.
        /// </summary>
        public void HideUCPGui()
        {
            UCPCom.HideUCP();
        }

        /// <summary>
        /// The start.
        /// </summary>
        /// <returns>
        /// True if UCP can start.
        /// </returns>
        public bool Start()
        {
            // A job can start only from IDLE or PAUSED; the DLL call is skipped entirely when the
            // state does not allow it.
            return ((nMachineState == (int)State.IDLE || nMachineState == (int)State.PAUSED) && UCPCom.StartJob());
        }

        /// <summary>
        /// The Pause.
        /// </summary>
        /// <returns>
        /// True if UCP can pause.
        /// </returns>
        public bool Pause()
        {
            return ((nMachineState == (int)State.ENGRAVING) && UCPCom.StopJob());
        }

        /// <summary>
        /// The Resume.
        /// </summary>
        /// <returns>
        /// True if UCP can resume.
        /// </returns>
        public bool Resume()
        {
            return ((nMachineState == (int)State.PAUSED) && UCPCom.ResumeJob());
        }

        /// <summary>
        /// Gets the job index.
        /// </summary>
        /// <returns>
        /// Current job index.
        /// </returns>
        public int GetJobIndex()
        {
            return RequestJobIndex();
        }

        /// <summary>
        /// Finds the fiducial offset.
        /// </summary>
        /// <returns>
        /// True if offset is found.
        /// </returns>
        public bool FindFiducialOffsetRequest()
        {
           bool bFound = true;
           // With rotated templates set, the rotation search does the match and sends the offset
           // by itself.
           if (RegistrationTemplateDefs.MultipleRotTemplates)
             {
                 FindMatchwithRotation();
             }
             else
             {
                var filutil = new FileUtilities();
                var ilsdir = filutil.GetPELVEBEXDirectory("ULSILS", null);
                strFidName = ilsdir + "fiducial" + m_JobIndex + ".bmp";
                var jobFile = (strFidName + "\0").ToCharArray();
                var sourcefile = ilsdir + "snapshot.bmp";
                var sourceFidFile = (sourcefile + "\0").ToCharArray();
                this.AngleOfRotation = 0;
                FidDimXY[0] = m_FidDimension.X;
                FidDimXY[1] = m_FidDimension.Y;


                // A failed find is reported as NOT_FOUND.
                bFound = FindFiducial(jobFile, sourceFidFile, FidParams, FidDimXY, PixDimXY, FidType);

                this.XYOff.X = FidParams[0];
                this.XYOff.Y = FidParams[1];
                this.nFidCaptureState = bFound ? (int)CaptureState.FOUND : (int)CaptureState.NOT_FOUND;
                // Offsets are not sent while the engraver is in ABORT, but the local offset and
                // capture state are still updated.
                if (this.EngraverState != (int)State.ABORT)
                {
                    SendFiducialOffset(this.FidParams, this.nFidCaptureState, this.AngleOfRotation);
                }
             }

            return bFound;
        }

        /// <summary>
        /// Matches the fiducial offset request.
        /// </summary>
        /// <param name="nFidType">Type of the fid.</param>
        /// <returns>True for success.</returns>
        public bool MatchFiducialOffsetRequest(int nFidType)
        {
            bool bRet = true;
            this.AngleOfRotation = 0;
            var filutil = new FileUtilities();
            var ilsdir = filutil.GetPELVEBEXDirectory("ULSILS", null);
            var isRegPELVEBEX = nFidType == (int)RegistrationFiducialTypes.IMAGE_PATTERN ||
                           nFidType == (int)RegistrationFiducialTypes.PART_CLASSIFIER;
            // Image pattern and part classifier types share one camera template file; every other
            // type uses a template per job index.
            strFidName = isRegPELVEBEX ? ilsdir + "camerafiducial.bmp" : ilsdir + "fiducial" + m_JobIndex + ".bmp";
            var jobFile = (strFidName + "\0").ToCharArray();
            var sourcefile = ilsdir + "snapshot.bmp";
            var sourceFidFile = (sourcefile + "\0").ToCharArray();
            this.nFidCaptureState = MatchFiducial(jobFile, sourceFidFile, this.FidParams) ? (int)CaptureState.FOUND : (int)CaptureState.NOT_FOUND;

            this.XYOff.X = this.FidParams[0];
            this.XYOff.Y = this.FidParams[1];
            if (this.EngraverState != (int)State.ABORT)
            {
                bRet = SendFiducialOffset(this.FidParams, this.nFidCaptureState, this.AngleOfRotation);
            }

            return bRet;
        }


        /// <summary>
        /// Fasts the match fiducial offset request.
        /// </summary>
        /// <param name="nFidType">Type of the fid.</param>
        /// <returns>True for success.</returns>
        public bool FastMatchFiducialOffsetRequest(int nFidType)
        {
            bool bRet = true;
            var filutil = new FileUtilities();
            var ilsdir = filutil.GetPELVEBEXDirectory("ULSILS", null);
            var isRegPELVEBEX = nFidType == (int)RegistrationFiducialTypes.IMAGE_PATTERN ||
                           nFidType == (int)RegistrationFiducialTypes.PART_CLASSIFIER;
            strFidName = isRegPELVEBEX ? ilsdir + "camerafiducial.bmp" : ilsdir + "fiducial" + m_JobIndex + ".bmp";
            var jobFile = (strFidName + "\0").ToCharArray();
            var sourcefile = ilsdir + "snapshot.bmp";
            var sourceFidFile = (sourcefile + "\0").ToCharArray();
            this.AngleOfRotation = 0;
            bool bMatched = FastMatch(jobFile, sourceFidFile, this.FidParams);

            // FidParams[2] is a match score where lower is better, for example 10 gives
            // HIGH_FOUND, 15 gives FOUND, 25 or 35 give LOW_FOUND and 40 or more gives NOT_FOUND.
            // A failed match gives NOT_FOUND.
            this.nFidCaptureState = !bMatched ? (int)CaptureState.NOT_FOUND : this.FidParams[2] <= (int)CaptureThreshold.FAILED
                                        ? (int)CaptureState.HIGH_FOUND
                                        : this.FidParams[2] <= (int)CaptureThreshold.MARGINAL
                                              ? (int)CaptureState.FOUND
                                              : this.FidParams[2] < (int)CaptureThreshold.ACCEPTABLE
                                                    ? (int)CaptureState.LOW_FOUND
                                                    : this.FidParams[2] < (int)CaptureThreshold.QUALITY
                                                          ? (int)CaptureState.LOW_FOUND
                                                          : (int)
                                                            CaptureState.NOT_FOUND;
            // Unlike Find and Match, this sends the offset even when the engraver is in ABORT.
            bRet = SendFiducialOffset(this.FidParams, this.nFidCaptureState, this.AngleOfRotation);
            this.XYOff.X = this.FidParams[0];
            this.XYOff.Y = this.FidParams[1];
            return bRet;
        }

        /// <summary>
        /// Generates and saves the fiducial template.
        /// </summary>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public bool GenterateFiducialTemplate()
        {
            return this.GenterateFiducialTemplate(this.FidType);
        }

        /// <summary>
        /// Genterates the fiducial template.
        /// </summary>
        /// <param name="nFidType">Type of the fid.</param>
        /// <returns>Return true when template is generated.</returns>
        public bool GenterateFiducialTemplate(int nFidType)
        {
            var filutil = new FileUtilities();
            var ilsdir = filutil.GetPELVEBEXDirectory("ULSILS", null);
            if (nFidType == (int)RegistrationFiducialTypes.IMAGE_PATTERN ||  nFidType == (int)RegistrationFiducialTypes.PART_CLASSIFIER )
            {
                strFidName = ilsdir + "camerafiducial.bmp";
            }
            else
            {
                strFidName = ilsdir + "fiducial" + m_JobIndex + ".bmp";
            }

            // The old template is deleted first so a failed generation cannot leave a stale one in
            // place.
            if(File.Exists(strFidName))
            {
                File.Delete(strFidName);
            }

            // A zero fiducial dimension falls back to 100 pixels on that axis.
            FidDimXY[0] = m_FidDimension.X == 0 ? 100 : m_FidDimension.X;
            FidDimXY[1] = m_FidDimension.Y == 0 ? 100 : m_FidDimension.Y;
            var jobFile = (strFidName + "\0").ToCharArray();
            // No source file is passed, so the template is produced from input the DLL gathers
            // itself.
            char[] sourceFidFile = null;
            this.PixDimXY[0] = this.m_PixDimension.X;
            this.PixDimXY[1] = this.m_PixDimension.Y;
            return GenerateFidTemplate(jobFile, sourceFidFile, FidDimXY, PixDimXY, nFidType);
        }

        /// <summary>
        /// Tries up to ten rotated templates named fiducial&lt;job&gt;-&lt;n&gt;.bmp, keeps matches
        /// whose offset is under 20 pixels on both axes, and sends the best one with its angle.
        /// </summary>
        public void FindMatchwithRotation()
        {
          
            var filutil = new FileUtilities();
            var ilsdir = filutil.GetPELVEBEXDirectory("ULSILS", null);
            var sourcefile = ilsdir + "snapshot.bmp";
            var jobFile = (strFidName + "\0").ToCharArray();
            var sourceFidFile = (sourcefile + "\0").ToCharArray();
            var templateList = new List<RegistratoinTemplateRecord>();
            this.AngleOfRotation = 0;
            UCPCom.GetTickCount();

           for (uint count = 0; count < RegistrationTemplateDefs.Interations; count++)
            {
                var angle = RegistratoinTemplateRecord.RotationAngle(count);
                var regfile = ilsdir + "fiducial" + m_JobIndex + "-"+ count+".bmp";
              

                if (File.Exists(regfile))
                {
                    jobFile = (regfile + "\0").ToCharArray();
                    bool bMatched = FastMatch(jobFile, sourceFidFile, FidParams);
                  
                    // Failed matches, and matches offset by 20 pixels or more on either axis, are
                    // rejected as false hits.
                    if (bMatched && (Math.Abs(FidParams[0])<20 )&& (Math.Abs(FidParams[1]) < 20 ))
                    {
                        templateList.Add(new RegistratoinTemplateRecord { Count = count, Result = FidParams[2], Angle = angle, Offset = new[] { FidParams[0], FidParams[1] } });
                    }

                    // Each rotated template is used once and deleted, and the rotation mode is
                    // switched off, so the next request falls back to the single template.
                    File.Delete(regfile);
                    RegistrationTemplateDefs.MultipleRotTemplates = false;
                }
            }

            nFidCaptureState = (int)CaptureState.NOT_FOUND;
            // OrderBy puts the lowest (best) score first, and only that first record is used.
            var sortedList = templateList.OrderBy(record => record.Result);
            foreach (var item in sortedList)
            {
                var end = 0;
                Console.WriteLine(" time {0} top score {1} anlge {2} offset {3} {4}\n", end, item.Result, item.Angle, item.Offset[0], item.Offset[1]);
                AngleOfRotation = item.Angle;
                FidParams[0] = item.Offset[0];
                FidParams[1] = item.Offset[1];
                // Scores under 12 give HIGH_FOUND, 12 up to 18 give FOUND, anything higher gives
                // NOT_FOUND.
                nFidCaptureState = item.Result < (int)CaptureThreshold.FAILED ? (int)CaptureState.HIGH_FOUND
                                        : item.Result >= (int)CaptureThreshold.FAILED && item.Result < (int)CaptureThreshold.MARGINAL ? (int)CaptureState.FOUND : (int)CaptureState.NOT_FOUND;       
                break;
            }

            // If nothing was kept, the last offset is sent with an angle of zero as NOT_FOUND.
            SendFiducialOffset(FidParams, nFidCaptureState, AngleOfRotation);
        }


        /// <summary>
        /// Sends the auto locate.
        /// </summary>
        /// <param name="bOnlyFids">The b only fids.</param>
        /// <returns>true if action can be started.</returns>
        public bool SendAutoLocate(bool bOnlyFids)
        {
            return ((nMachineState == (int)State.PAUSED || nMachineState == (int)State.IDLE) && UCPCom.AutoLocate(bOnlyFids));
        }

        /// <summary>
        /// Goes to the next fiducial based on the order.
        /// </summary>
        /// <param name="nFidOrder">fiducial order.</param>
        /// <returns>True if going to next fiducial can be activated.</returns>
        public bool SendNextLocation(int nFidOrder)
        {
            return ((nMachineState == (int)State.PAUSED || nMachineState == (int)State.IDLE) && UCPCom.NextLocation(nFidOrder));
        }

        /// <summary>
        /// Sends a camera calibration request.
        /// </summary>
        /// <param name="nTarget">camera target order.</param>
        /// <returns>True when request is sent.</returns>
        public bool SendCameraCalibration(int nTarget)
        {
            return ((nMachineState == (int)State.PAUSED || nMachineState == (int)State.IDLE) &&  UCPCom.CalibrateCamera(nTarget));
        }

        /// <summary>
        /// Sets the list of fiducial to use in registration.
        /// </summary>
        /// <returns>Succes if the information is being set.</returns>
        public bool SetListofFids()
        {
            // Lighting outside 0 to 100 is reset to 0 before it is sent.
            if (this.Light < 0 || this.Light > 100)
            {
                this.Light = 0;
            }

            return SetFidInfo(this.ReferenceFidLocations, this.FoundFidLocations, this.SystemOffsetXY, this.FidCount, this.Light, this.FidType);
        }

        /// <summary>
        /// Sends a save camera calibration code.
        /// </summary>
        /// <returns>True if request is sent.</returns>
        public bool SendSaveCameraCalibration()
        {
            return UCPCom.SaveCameraCalibration();
        }

        /// <summary>
        /// The goto xy.
        /// </summary>
        /// <param name="XY">
        /// The xy.
        /// </param>
        /// <returns>
        /// True is command to goto xy is activated.
        /// </returns>
        public bool GotoXY(Point XY)
        {
            this.TargetLocationXY[0] = XY.X;
            this.TargetLocationXY[1] = XY.Y;
            return UCPCom.Goto(this.TargetLocationXY, 0);
        }

        /// <summary>
        /// Sends the goto target request.
        /// </summary>
        /// <param name="nTarget">Active target order.</param>
        /// <returns>True if request is sent.</returns>
        public bool SendGotoTarget(int nTarget)
        {
            return UCPCom.GotoTarget(nTarget);
        }

        /// <summary>
        /// Requests machine information.
        /// </summary>
        /// <returns>True for success.</returns>
        public bool RequestMachineInfo()
        {
            int nAbort = 0;
            bool bRet = UCPCom.GetMachineInfo(this.CameraOffsetXY, this.PixDimXY, ref nAbort);

            if (bRet)
            {
                this.m_CameraOffset.X = this.CameraOffsetXY[0];
                this.m_CameraOffset.Y = this.CameraOffsetXY[1];

                // Pixel dimensions from the machine are kept only inside 671 to 784 for X and 766
                // to 879 for Y; anything else keeps the current value (734 by 830 from the
                // constructor).
                this.PixDimXY[0] = this.PixDimXY[0] > 670 && this.PixDimXY[0] < 785 ? this.PixDimXY[0] : this.m_PixDimension.X;
                this.PixDimXY[1] = this.PixDimXY[1] > 765 && this.PixDimXY[1] < 880 ? this.PixDimXY[1] : this.m_PixDimension.Y;
                this.m_PixDimension.X = this.PixDimXY[0];
                this.m_PixDimension.Y = this.PixDimXY[1];
                this.nAbortCode = nAbort;
            }

            return bRet;
        }

        /// <summary>
        /// Requests fiducial information.
        /// </summary>
        /// <returns>True if request has been sent.</returns>
        public bool RequestFidInfo()
        {
            bool bRet = UCPCom.GetRegInfo(this.ReferenceFidLocations, this.FoundFidLocations, this.FidDimXY, this.SystemOffsetXY, ref this.m_Light, ref this.m_JobIndex, ref m_FidType, ref this.m_nFidCount);
            this.m_FidDimension.X = this.FidDimXY[0];
            this.m_FidDimension.Y = this.FidDimXY[1];

            return bRet;
        }

        /// <summary>
        /// Requests the registration information.
        /// </summary>
        /// <returns>True is info is available.</returns>
        public bool RequestRegInfo()
        {
            var bRet = UCPCom.GetRegInfo(
                this.ReferenceFidLocations,
                this.FoundFidLocations,
                this.FidDimXY,
                this.SystemOffsetXY,
                ref this.m_Light,
                ref this.m_JobIndex,
                ref m_FidType,
                ref this.m_nFidCount);

            this.m_FidDimension.X = this.FidDimXY[0];
            this.m_FidDimension.Y = this.FidDimXY[1];

            // The machine info is requested either way; both requests must work.
            return this.RequestMachineInfo() && bRet;
        }

        /// <summary>
        /// Set the Fiducial information as requested by the GUI.
        /// </summary>
        /// <param name="Lighting">set lighting.</param>
        /// <param name="nFiducialType">set Fid type.</param>
        /// <returns>Returns true if request is sent.</returns>
        public bool SendFidInfo(int Lighting, int nFiducialType)
        {
            // FIDUCIAL_NOT_ASSIGNED keeps the current type instead of overwriting it.
            m_FidType = nFiducialType == (int)RegistrationFiducialTypes.FIDUCIAL_NOT_ASSIGNED ? m_FidType : nFiducialType;
            this.m_Light = Lighting;
            return SetFidInfo(this.ReferenceFidLocations, this.FoundFidLocations, this.SystemOffsetXY, this.m_nFidCount, this.m_Light, m_FidType);
        }

        /// <summary>
        /// Requests the carriage location.
        /// </summary>
        /// <returns>True when the command is done.</returns>
        public bool RequestCarriageLocation()
        {
            return GetCarriageLocation(CarriageXY);
        }

        /// <summary>
        /// Sets the undo fid relocation.
        /// </summary>
        public void UndoFidRelocation()
        {
            UndoFidAssignment();
        }

        /// <summary>
        /// Shuts down the remote communication.
        /// </summary>
        public void Disconnect()
        {
            KillPipe();
        }

        /// <summary>
        /// Sets the update deviceinfo click.
        /// </summary>
        public void UpdateDevInfo()
        {
            UpdateDeviceInfo();
        }

        /// <summary>
        /// Returns the engraver state as string.
        /// </summary>
        /// <returns>current engraver state string.</returns>
        private string GetEngraverStateString()
        {
            string buffer = string.Empty;
            if (nMachineState == (int)State.IDLE)
            {
                buffer = State.IDLE.ToString();
            }
            else if (nMachineState == (int)State.PAUSED)
            {
                buffer = State.PAUSED.ToString();
            }
            else if (nMachineState == (int)State.INITIAL)
            {
                buffer = State.INITIAL.ToString();
            }
            else if (nMachineState == (int)State.HOMING)
            {
                buffer = State.HOMING.ToString();
            }
            else if (nMachineState == (int)State.MANUALMOTION)
            {
                buffer = State.MANUALMOTION.ToString();
            }
            else if (nMachineState == (int)State.ENGRAVING)
            {
                buffer = State.ENGRAVING.ToString();
            }
            else if (nMachineState == (int)State.PROCESSJOB)
            {
                buffer = State.PROCESSJOB.ToString();
            }
            else if (nMachineState == (int)State.UNKNOWN)
            {
                buffer = State.UNKNOWN.ToString();
            }
            else if (nMachineState == (int)State.ABORT || nMachineState == (int)State.JOBCOMPLETE || nMachineState == (int)State.AUTOFOCUS)
            {
                buffer = ((State)nMachineState).ToString();
            }

            return buffer;
        }

        /// <summary>
        /// Returns a string version of the current error code.
        /// </summary>
        /// <returns>Current engraver error code.</returns>
        private string GetAbortCodeString()
        {
            string buffer = string.Empty;
            if (nAbortCode == (int)Abort.MachineOK)
            {
                buffer = Abort.MachineOK.ToString();
            }
            else if (nAbortCode == (int)Abort.TopDoor)
            {
                buffer = Abort.TopDoor.ToString();
            }
            else if (nAbortCode == (int)Abort.RightDoor)
            {
                buffer = Abort.RightDoor.ToString();
            }
            else if (nAbortCode == (int)Abort.RearDoor)
            {
                buffer = Abort.RearDoor.ToString();
            }
            else if (nAbortCode == (int)Abort.Power)
            {
                buffer = Abort.Power.ToString();
            }
            else if (nAbortCode == (int)Abort.LowBattery)
            {
                buffer = Abort.LowBattery.ToString();
            }
            else if (nAbortCode == (int)Abort.FireAlarm)
            {
                buffer = Abort.FireAlarm.ToString();
            }
            else if (nAbortCode == (int)Abort.Filter)
            {
                buffer = Abort.Filter.ToString();
            }
            else if (nAbortCode == (int)Abort.AirPressureLow)
            {
                buffer = Abort.AirPressureLow.ToString();
            }
            else if (nAbortCode == (int)Abort.AirAssistFault)
            {
                buffer = Abort.AirAssistFault.ToString();
            }
            else
            {
                // Any code not listed is shown as the general ABORT text.
                buffer = State.ABORT.ToString();
            }

            return buffer;
        }

        /// <summary>
        /// The send capture state.
        /// </summary>
        /// <param name="nState">
        /// The n state.
        /// </param>
        public void SendCaptureState(CaptureState nState)
        {
            this.FidCaptureState = (int)nState;
            SendFiducialOffset(this.FidParams, FidCaptureState, this.AngleOfRotation);
        }

        /// <summary>
        /// The event listener.
        /// </summary>
        public void EventListener()
        {
            // These flags are taken from the state before this event changes it, so an event that
            // sets ABORT or JOBCOMPLETE still counts as busy or ready for this tick.
            bool isJobCompleteReady = EngraverState == (int)State.IDLE || EngraverState == (int)State.PAUSED;
            bool isJobCompletePaused = EngraverState == (int)State.PAUSED;
            var isStateEngBusy = EngraverState == (int)State.ENGRAVING || EngraverState == (int)State.AUTOFOCUS ||
                                 EngraverState == (int)State.PROCESSJOB || EngraverState == (int)State.MANUALMOTION ||
                                 EngraverState == (int)State.IDLE;

            // Set engraver state.
            EngraverState = Event == RemoteEvents.JobAbort ||
                            (Event == RemoteEvents.JobComplete && this.EngraverState == (int)State.ABORT)
                                ? (int)State.ABORT
                                : this.EngraverState;
            // JobComplete gives JOBCOMPLETE unless the machine was paused or is in ABORT.
            EngraverState = Event == RemoteEvents.JobComplete && !isJobCompletePaused && EngraverState != (int)State.ABORT
                                ? (int)State.JOBCOMPLETE
                                : EngraverState;
            // Busy and ready are only raised here; the next status poll sets them from the machine
            // again.
            nMachineBusy = isStateEngBusy ? 1 : nMachineBusy;
            nMachineReady = isJobCompleteReady || isJobCompletePaused ? 1 : nMachineReady;

            Console.Write("CR: State {0} {1} {2}\n", isStateEngBusy, EngraverState, this.imaging);

            // Grab a picture when the state requests it.
            if (this.imaging != null)
            {
                // An ABORT state blocks image grabs and offset requests for this tick.
                isStateEngBusy = EngraverState == (int) State.ABORT ? false : isStateEngBusy;

                if (isStateEngBusy && Event == RemoteEvents.FastMatch)
                {
                    // A failed grab skips the request, and the event is still cleared below.
                    if (this.imaging.Grab(false))
                    {
                        this.FastMatchFiducialOffsetRequest(this.FidType);
                    }
                }
                else if (isStateEngBusy && Event == RemoteEvents.Find)
                {
                    if (this.imaging.Grab(false))
                    {
                        this.FindFiducialOffsetRequest();
                    }
                }
                else if (isStateEngBusy && Event == RemoteEvents.Match)
                {
                    if (this.imaging.Grab(false))
                    {
                        this.MatchFiducialOffsetRequest(this.FidType);
                    }
                }
            }
          
            if ((isStateEngBusy ||this.Ready) && Event == RemoteEvents.FidLocated)
            {
                this.DoNextFid();
            }

            // TakeSnapShot is the only event left pending past this call, so it is seen again on
            // every tick until it is replaced.
            if (Event == RemoteEvents.TakeSnapShot)
            {
                return;
            }

            Event = RemoteEvents.NoEvent;
        }

        /// <summary>
        /// The do next fid.
        /// </summary>
        public void DoNextFid()
        {
            // The fid order steps forward and wraps to 0 after the last fid, for example with 3
            // fids it goes 0, 1, 2, 0.
            this.m_nFidOrder = (this.FidOrder + 1 < this.m_nFidCount) ? this.m_nFidOrder + 1 : 0;
            this.RequestFidInfo();
        }
    }
}
