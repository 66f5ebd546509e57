/*
 * Teaches new registration-mark positions: the form shows live camera video, moves the carriage to
 * each mark through UCPCom, and on Capture takes a snapshot, matches the mark and turns its pixel
 * offset into a machine location. Each mark is taught in two steps: nextButton_Click moves to the
 * mark and advances ucpCom.FidOrder, then captureButton_Click stores the result at slot FidOrder -
 * 1 of NewFidLoc. A 100 ms timer calls RequestStatus, which refreshes the labels and button states
 * through Invoke on the UI thread. When FidOrder and the capture count both reach FidCount, Save
 * writes every stored location back into ucpCom. The shared bClose flag stops the timer callbacks,
 * drawing and video switching once closing starts.
 */
using System.Drawing;
using System.Runtime.InteropServices;
using System;
using System.IO;
using System.Windows.Forms;

namespace CameraRegistrationGui
{
    public partial class TeachLocationForm : Form
    {
        /// <summary>
        /// Sending WM_NCLBUTTONDOWN with HT_CAPTION makes Windows treat a press on the header as a
        /// press on a title bar, so the borderless form can be dragged.
        /// </summary>
        public const int WM_NCLBUTTONDOWN = 0xA1;
        public const int HT_CAPTION = 0x2;
        
        [DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);
        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();

        /// <summary>
        /// Static, so it is shared by every instance of this form; CloseApplication disables and
        /// disposes it only when it is still enabled.
        /// </summary>
        private static System.Timers.Timer aTimer1;
        private Imaging imaging;
        private System.Drawing.Image newVideoImage;
        private System.Drawing.Bitmap newVideoBitmap;
        private UCPCom ucpCom;
        private System.Drawing.Size videoSizeXY;
        private CameraDevice Camera;
        /// <summary>
        /// Never set in this code, so the debug-only enabling and console output stay off unless it
        /// is changed.
        /// </summary>
        private bool bDebugMode;
        /// <summary>
        /// Guards ToggleImage against re-entry while a snapshot or a video switch is in progress.
        /// </summary>
        private bool bToggling;
        /// <summary>
        /// Set by Save; after that, nextButton_Click moves to the captured locations in NewFidLoc
        /// instead of the reference locations.
        /// </summary>
        private bool bSavedLocations;
        /// <summary>
        /// Set to false once live video or a snapshot is shown; while true, UpdateButtons will not
        /// re-enable Next or Capture.
        /// </summary>
        private bool bSuspendButtons;
        /// <summary>
        /// Once true, the timer callback, drawing, capture and video switching all return early, so
        /// nothing touches controls that are being disposed.
        /// </summary>
        private bool bClose;
        private int nLight;
        /// <summary>
        /// Captured locations packed as X,Y pairs: mark n uses slots 2n and 2n+1.
        /// </summary>
        private int[] NewFidLoc;
        private int nJobIndex;
        private int nFidType;
        /// <summary>
        /// Number of marks captured so far, taken from FidOrder after a successful capture; Save
        /// and UpdateButtons compare it with FidCount.
        /// </summary>
        private int nCaptureCount;
        /// <summary>
        /// Quality value shown by UpdateMain; zero means "no rating", and Capture in the teach
        /// branch resets it to zero.
        /// </summary>
        private int m_nTolerance;
        private string sPelvebexIlsPath;
        private System.Drawing.Point FidLoc;
        public CameraRegistrationGui.TransText.TransText TText;

        private string strStatusText = "";
        private string strCarriageText = "";
        private string strLocationText = "";
        private string strNewLocationText = "";
        private string strHeader = CameraRegistrationGui.Properties.Settings.Default.TeachLocHeader;
        private string strRegistrationMarkStatus = "Carriage Location";
        private string strInstruction = "Relocate registration marks \n1. Move registration mark to the center of the view. \n2. Press Capture Location to find center.\n3. Save the new locations when all marks are captured.";
        private System.Drawing.Point MainLocation = new System.Drawing.Point(0, 0);
        /// <summary>
        /// Difference between the measured and the reference position of the first mark;
        /// nextButton_Click adds it to the targets of later marks while no locations have been
        /// saved.
        /// </summary>
        private System.Drawing.Point Translation = new System.Drawing.Point(0, 0);
        /// <summary>
        /// Crosshair position in the snapshot, in view pixels, set by StoreNewFidLocation and drawn
        /// by teachPictureBox_Paint.
        /// </summary>
        private System.Drawing.Point ViewFidCenter = new System.Drawing.Point(0, 0);
        /// <summary>
        /// These three defaults stay in use only when UCPCom is not Ready in InitUcpCom; otherwise
        /// they are replaced by machine values.
        /// </summary>
        private System.Drawing.Point FidDim = new System.Drawing.Point(100, 100);
        private System.Drawing.Point PixDim = new System.Drawing.Point(745, 833);
        private System.Drawing.Point CameraOffset = new System.Drawing.Point(1360, -50);

        public TeachLocationForm(System.Drawing.Point mainLocation, CameraDevice camera, string strPelvebexIlsPath,
            UCPCom UcpComm)
        {
            InitializeComponent();
            // Double buffering, with all painting done in WM_PAINT, keeps the borderless skinned
            // form from flickering when it is redrawn.
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            // Must match the picture box size in the designer (704 x 480), because
            // StoreNewFidLocation takes the view center from these values.
            videoSizeXY.Width = 704;
            videoSizeXY.Height = 480;
            newVideoBitmap = new Bitmap(videoSizeXY.Width, videoSizeXY.Height);
            teachPictureBox.Cursor = System.Windows.Forms.Cursors.Arrow;

            TText = new TransText.TransText();
            // Runs before the header text is assigned below, because InitLabels may replace
            // strHeader with the translated header.
            InitLabels();

            headerLabel.Text = strHeader;

            // Rebuilds the skinned title bar from the form width. For example, with a form width
            // of 774 and a LeftPanel width of 15, the header is 744 wide at X 15, the right cap
            // sits at X 759, and the 13-pixel close button lands at X 720.
            HeaderPanel.Width = this.Width - 2 * LeftPanel.Width;
            HeaderPanel.Location = new System.Drawing.Point(LeftPanel.Width, -1);
            // Centers the label horizontally on the header: half the header width minus half the
            // label width, plus the header's X.
            headerLabel.Location = new System.Drawing.Point(HeaderPanel.Location.X + HeaderPanel.Width / 2 - headerLabel.Width / 2, HeaderPanel.Location.Y + 10);

            RightPanel.Width = LeftPanel.Width;
            RightPanel.Height = LeftPanel.Height;
            LeftPanel.Location = new System.Drawing.Point(HeaderPanel.Location.X - LeftPanel.Width, HeaderPanel.Location.Y);
            RightPanel.Location = new System.Drawing.Point(HeaderPanel.Location.X + HeaderPanel.Width, HeaderPanel.Location.Y);
            CloseButton1.Location = new System.Drawing.Point(RightPanel.Location.X - 3 * CloseButton1.Width, RightPanel.Location.Y + 10);

            // Dragging the header moves the whole form; see TeachLocationForm_MouseDown.
            HeaderPanel.MouseDown += new System.Windows.Forms.MouseEventHandler(TeachLocationForm_MouseDown);
            MainLocation = mainLocation;
            sPelvebexIlsPath = strPelvebexIlsPath;
            Camera = camera;
            ucpCom = UcpComm;
        }

        /// <summary>
        /// Order matters here: machine data must be loaded before the fiducial file name can use
        /// JobIndex, and the timer starts only after the file check. So if that check closes the
        /// form, no polling ever begins.
        /// </summary>
        private void TeachLocationForm_Load(object sender, System.EventArgs e)
        {
            saveButton.Enabled = false;
            videoPictureBox.BringToFront();
            InitUcpCom();

            FileUtilities FileUtil = new FileUtilities();
            // Replaces the path passed to the constructor with the directory that FileUtilities
            // resolves; the camera then reads its settings from the same place.
            sPelvebexIlsPath = FileUtil.GetPELVEBEXDirectory("ULSILS", null);
            Camera.IniPath = sPelvebexIlsPath;
            string sPelvebexIlsFidPath = sPelvebexIlsPath + "fiducial" + ucpCom.JobIndex + ".bmp";

            // show error if registration mark capture param has not been setup
            if (!File.Exists(sPelvebexIlsFidPath))
            {
                CameraMessageBox msgBox = new CameraMessageBox();
                int result = msgBox.MessageBoxError("Error", "No registration mark information,\nexit and follow registration mark setup\n", 0);
                // Only the OK result closes the form; any other result falls through and the
                // dialog carries on without a reference image.
                if (result == (int)System.Windows.Forms.DialogResult.OK)
                {
                    CloseButton1.PerformClick();
                    return;
                }
            }
            
            aTimer1 = new System.Timers.Timer();
            aTimer1.Elapsed += new System.Timers.ElapsedEventHandler(RequestStatus);
            // Polls roughly ten times a second. Elapsed is raised off the UI thread, which is why
            // RequestStatus goes through the Invoke-based updaters.
            aTimer1.Interval = 100;
            aTimer1.Enabled = true;

            instructionLabel1.Text = strInstruction;
            SetLiveVideo();
            Location = MainLocation;
            TopMost = true;
            BtnClose.Enabled = true;
        }

        /// <summary>
        /// Creates UCPCom if none was passed in, and copies machine and registration data only when
        /// the link is Ready. The reference location, the status text and the buffer size are read
        /// either way.
        /// </summary>
        public void InitUcpCom()
        {
            if (ucpCom == null)
                ucpCom = new UCPCom();

            if (ucpCom.Ready)
            {
                ucpCom.RequestRegInfo();
                ucpCom.RequestMachineInfo();
                FidDim = ucpCom.FidDimension;
                PixDim = ucpCom.PixDimension;
                nLight = ucpCom.Light;
                nJobIndex = ucpCom.JobIndex;
                nFidType = ucpCom.FidType;
                CameraOffset = ucpCom.CameraOffset;
            }

            FidLoc.X = ucpCom.ReferenceFidLocationX;
            FidLoc.Y = ucpCom.ReferenceFidLocationY;
            strCarriageText = strRegistrationMarkStatus + "X: " + ucpCom.CarriageLocationX +
                "  Y: " + ucpCom.CarriageLocationY + "    Registration Mark:";
            // Room for two ints per mark, for at least 4 marks (8 ints). Indexing in
            // StoreNewFidLocation and saveButton_Click must stay within this.
            int nOrder = (ucpCom.FidCount > 4) ? ucpCom.FidCount : 4;
            NewFidLoc = new int[nOrder * 2];

            // Teaching starts at mark 0; each Goto advances this counter.
            ucpCom.FidOrder = 0;
        }

        /// <summary>
        /// A failure in any lookup skips the rest of them, so the remaining controls keep their
        /// designer text and an error box is shown.
        /// </summary>
        private void InitLabels()
        {
            try
            {
                strHeader = TText.Get((int)TransText.ID.TT_TEACHLOCATIONHDR);
                nextButton.Text = TText.Get((int)TransText.ID.TT_GOTOREG);
                captureButton.Text = TText.Get((int)TransText.ID.TT_CAPTURELOC);
                saveButton.Text = TText.Get((int)TransText.ID.TT_SAVELOC);
                BtnClose.Text = TText.Get((int)TransText.ID.TT_CLOSE);
                BtnUndo.Text = TText.Get((int)TransText.ID.TT_UNDO);
            }
            catch (Exception ex)
            {
                string errmsg = "Error loading language strings: ";
                errmsg = errmsg + ex.Message + "\n";
                CameraMessageBox msgBox = new CameraMessageBox();
                msgBox.MessageBoxError("Error", errmsg, 0);
            }

        }

        /// <summary>
        /// Returns at once if live video is already running or the form is closing. Otherwise it
        /// opens an Imaging on videoPictureBox, raising Camera.VideoDeviceNum each time the opened
        /// device name differs from Camera.VideoDeviceName. The search stops on a match or once the
        /// device number reaches 3.
        /// </summary>
        private void SetLiveVideo()
        {
            if (imaging != null && imaging.ImCaptureState == (int)CameraDevice.capState.live)
                return;

            // don't update capture device if toggling or closing 
            if (bClose)
                return;
 
            if (videoPictureBox.InvokeRequired)
            {
                SetLiveVideoCallback d = new SetLiveVideoCallback(SetLiveVideo);
                d.Invoke();
            }
            else
            {
                if (!videoPictureBox.InvokeRequired)
                {
                    do
                    {
                        imaging = new Imaging(Camera, videoPictureBox);
                        // Switch devices	
                        if (Camera.VideoDeviceName != imaging.VideoDevice)
                            Camera.VideoDeviceNum++;
                        if (Camera.VideoDeviceName == imaging.VideoDevice)
                        {
                            break;
                        }
                        if (imaging != null && (Camera.VideoDeviceName == imaging.VideoDevice))
                        {
                            break;
                        }

                    } while (Camera.VideoDeviceNum < 3);

                    // Live mode is recorded only when a matching device was found; the video box
                    // is then put in front of the snapshot box and the buttons are released.
                    if (Camera.VideoDeviceName == imaging.VideoDevice)
                    {
                        Camera.CaptureState = (int)CameraDevice.capState.live;
                        ucpCom.CameraImaging = imaging;
                        videoPictureBox.BringToFront();
                        teachPictureBox.SendToBack();
                        bSuspendButtons = false;
                    }
                }
            }
        }

        /// <summary>
        /// Timer callback: it builds the engraver status line, asking for a repaint of the snapshot
        /// crosshair while a still image is shown, and then pushes the text and button states to
        /// the controls.
        /// </summary>
        private void RequestStatus(Object source, System.Timers.ElapsedEventArgs e)
        {
            if (bClose)
                return;

            // The abort code is shown only in the IDLE state, for example "State: <state>  Status:
            // <code>".
            if (ucpCom.EngraverState == (int)UCPCom.EngraverStates.IDLE)
            {
                strStatusText = "State: " + ucpCom.strEngraverState + "  Status: " + ucpCom.strAbortCode;
            }
            else
                strStatusText = "State: " + ucpCom.strEngraverState;

            if (imaging.ImCaptureState == (int)CameraDevice.capState.normal)
            {
                teachPictureBox.Invalidate();
            }

            UpdateMain();
            UpdateButtons();
        }

        /// <summary>
        /// A single button covers both modes. When the view is stopped on a snapshot it switches
        /// back to live video; when it is live it takes a snapshot, runs both mark-match requests
        /// and stores the located mark.
        /// </summary>
        private void captureButton_Click(object sender, System.EventArgs e)
        {
            if (bClose)
                return;

            bool bTeachLiveVideo = (imaging == null) || (Camera.CaptureState == (int)CameraDevice.capState.normal);
            if (bTeachLiveVideo)
            {
                m_nTolerance = 0;
                ToggleImage(true);
            }
            else
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                // The reference image for the current job must exist; it is the same file that the
                // load step checks for.
                string sPelvebexIlsFidPath = Camera.IniPath + "fiducial" + ucpCom.JobIndex + ".bmp";
                // Without live video (no camera) no snapshot is taken, so there is nothing to locate.
                if (File.Exists(sPelvebexIlsFidPath) && imaging.ImCaptureState == (int)CameraDevice.capState.live)
                {
                    // The snapshot must be taken before the match requests, so that FidOffset
                    // refers to the frozen frame whose crosshair is drawn afterwards.
                    ToggleImage(false);
                    ucpCom.MatchFiducialOffsetRequest(nFidType);
                    ucpCom.FastMatchFiducialOffsetRequest(nFidType);
                    bool bStored = StoreNewFidLocation();
                    teachPictureBox.Invalidate();
                    // Records how many marks have been captured. The save checks compare this with
                    // FidCount. A mark that could not be located is not counted.
                    if (bStored)
                        nCaptureCount = ucpCom.FidOrder;
                }

                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            }
        }

        /// <summary>
        /// Marshals itself onto the UI thread through Invoke. It then shows the last captured
        /// frame, scaled into the reusable 704 x 480 bitmap, and puts the snapshot box in front of
        /// the live view.
        /// </summary>
        private void DrawPictureBox()
        {
            if (bClose)
                return;

            if (teachPictureBox.InvokeRequired)
            {
                SetDrawPictureBoxCallback d = new SetDrawPictureBoxCallback(DrawPictureBox);
                this.Invoke(d);
            }
            else
            {
                if (!teachPictureBox.InvokeRequired)
                {
                    teachPictureBox.Image
                        = imaging.ResizeProportionally(this.newVideoImage, newVideoBitmap,
                        videoSizeXY.Width, videoSizeXY.Height);

                    // This adds one more Paint subscription each time a snapshot is drawn.
                    teachPictureBox.Paint += new PaintEventHandler(teachPictureBox_Paint);
                    videoPictureBox.SendToBack();
                    teachPictureBox.BringToFront();
                    bSuspendButtons = false;
                }
            }
        }

        /// <summary>
        /// Draws a dashed red crosshair (4 on, 2 off) only while a still image is shown and the
        /// form is not closing. With UCPCom present it marks the located mark at ViewFidCenter;
        /// without it, the crosshair marks the middle of the box.
        /// </summary>
        void teachPictureBox_Paint(object sender, PaintEventArgs e)
        {
            bool bVideoStopped = (imaging == null) || (imaging.ImCaptureState == (int)CameraDevice.capState.normal);

            if (!bVideoStopped || bClose)
                return;

            if (ucpCom != null)
            {
                using (System.Drawing.Pen myPen = new System.Drawing.Pen(System.Drawing.Color.Red, 2))
                {
                    myPen.DashPattern = new float[] { 4, 2 };
                    System.Drawing.Point p1 = new System.Drawing.Point(ViewFidCenter.X, 0);
                    System.Drawing.Point p2 = new System.Drawing.Point(ViewFidCenter.X, teachPictureBox.Height);
                    e.Graphics.DrawLine(myPen, p1, p2);

                    p1.X = 0;
                    p1.Y = ViewFidCenter.Y;
                    p2.X = teachPictureBox.Width;
                    p2.Y = ViewFidCenter.Y;
                    e.Graphics.DrawLine(myPen, p1, p2);
                }
            }
            else
            {
                using (Pen myPen = new Pen(System.Drawing.Color.Red, 2))
                {
                    myPen.DashPattern = new float[] { 4, 2 };
                    System.Drawing.Point p1 = new System.Drawing.Point(teachPictureBox.Width / 2, 0);
                    System.Drawing.Point p2 = new System.Drawing.Point(teachPictureBox.Width / 2, teachPictureBox.Height);
                    e.Graphics.DrawLine(myPen, p1, p2);

                    p1.X = 0;
                    p1.Y = teachPictureBox.Height / 2;
                    p2.X = teachPictureBox.Width;
                    p2.Y = teachPictureBox.Height / 2;
                    e.Graphics.DrawLine(myPen, p1, p2);
                }
            }
        }

        /// <summary>
        /// Turns the matched pixel offset into a machine location and stores it for the mark before
        /// the current FidOrder. It returns false, after showing an error, when the mark center
        /// falls outside the view.
        /// </summary>
        private bool StoreNewFidLocation()
        {
            // The offset is measured from the view center. For example, FidOffset (52, -40) gives
            // a center of (352 - 52, 240 + 40) = (300, 280), which is inside the 704 x 480 view
            // and so is accepted.
            ViewFidCenter.X = videoSizeXY.Width / 2 - ucpCom.FidOffset.X;
            ViewFidCenter.Y = videoSizeXY.Height / 2 - ucpCom.FidOffset.Y;
            if (ViewFidCenter.X > 0 && ViewFidCenter.Y > 0 && ViewFidCenter.X < videoSizeXY.Width && ViewFidCenter.Y < videoSizeXY.Height)
            {
                // Scale factor is PixDimension / 1000 per pixel. For example, PixDimension.X 745
                // gives 0.745, so an offset of 52 adds (int)38.74 = 38.
                double p_mmtoPix_X = ucpCom.PixDimension.X / 1000.0;
                double p_mmtoPix_Y = ucpCom.PixDimension.Y / 1000.0;

                System.Console.Write("pix loc {0} {1}\n", ucpCom.FidOffset.X, ucpCom.FidOffset.Y);

                // Camera position is the carriage position plus CameraOffset. For example,
                // carriage X 10000 with offset 1360 gives 11360, so with the 38 above locX =
                // 11398.
                int cX = ucpCom.CarriageLocationX + CameraOffset.X;
                int cY = ucpCom.CarriageLocationY + CameraOffset.Y;
                
                int locX = cX + (int)(ucpCom.FidOffset.X * p_mmtoPix_X);
                int locY = cY + (int)(ucpCom.FidOffset.Y * p_mmtoPix_Y);

                // FidOrder is 1 just after moving to the first mark. When nextButton_Click derived
                // FidLoc for that mark from the reference, FidLoc + CameraOffset is that
                // reference, so Translation becomes measured minus reference.
                if (ucpCom.FidOrder == 1)
                {
                    Translation.X = locX - (FidLoc.X + CameraOffset.X);
                    Translation.Y = locY - (FidLoc.Y + CameraOffset.Y);
                }
                strNewLocationText = "New registration mark X: " + locX + "  Y: " + locY;

                // nextButton_Click has already advanced FidOrder, so FidOrder 1 writes slots 0 and
                // 1, and FidOrder 3 writes slots 4 and 5. FidOrder 0 also maps to slot pair 0.
                int index = (ucpCom.FidOrder > 0) ? ucpCom.FidOrder - 1 : 0;
                NewFidLoc[index * 2] = locX;
                NewFidLoc[index * 2 + 1] = locY;

                // Shown as a one-based mark number capped at FidCount; for example FidOrder 2
                // gives index 1, shown as 2.
                index = index + 1 > ucpCom.FidCount ? index : index + 1;
                strStatusText = "Status - Store registration mark number: " + index + "  X:" + locX + " Y:" + locY;
                return true;
            }
            else
            {
                CameraMessageBox msgBox = new CameraMessageBox();
                msgBox.MessageBoxError("Error", "Could not locate registration mark,\nexit and follow registration mark setup\n", 0);
                return false;
            }
        }

        /// <summary>
        /// Invoke re-runs this method on the UI thread. When the call returns, the calling thread
        /// carries on, but its label writes are skipped because InvokeRequired is still true there.
        /// </summary>
        private void UpdateMain()
        {
            if (!bClose)
            {
                if (statusLabel1.InvokeRequired || carriageLabel1.InvokeRequired ||
                    fidLocationLabel1.InvokeRequired || newFiducialLocation1.InvokeRequired)
                {
                    UpdateDialogCallback d = new UpdateDialogCallback(UpdateMain);
                    this.Invoke(d);
                }

                // Rating bands: 24 to 39 is ACCEPTABLE, 40 and up is HIGH, 11 to 23 is LOW, and
                // anything else (10, or below) is UNACCEPTABLE. For example, 30 gives ACCEPTABLE
                // and 23 gives LOW.
                string strTolerance = (m_nTolerance > 23 && m_nTolerance < 40) ? "ACCEPTABLE" :
                                       (m_nTolerance >= 40) ? "HIGH" :
                                       (m_nTolerance <= 23 && m_nTolerance > 10) ? "LOW" : "UNACCEPTABLE";
                // A rating of zero leaves the status text as it is, so the engraver state or the
                // store message stays visible.
                strStatusText = (m_nTolerance == 0) ? strStatusText : "Status - Quality rating for captured registration mark is " + strTolerance;

                if (!statusLabel1.InvokeRequired)
                {
                    statusLabel1.Text = strStatusText;
                }
                if (!carriageLabel1.InvokeRequired)
                {
                    carriageLabel1.Text = strCarriageText;
                }

                if (!fidLocationLabel1.InvokeRequired)
                {
                    fidLocationLabel1.Text = strLocationText;
                }

                if (!newFiducialLocation1.InvokeRequired)
                {
                    newFiducialLocation1.Text = strNewLocationText;
                 
                }
            }
        }

        /// <summary>
        /// Enables Next and Capture only while the engraver is INITIALIZING or IDLE and the buttons
        /// are not suspended, and disables them in any other state. Debug mode turns them on first,
        /// but a busy state still turns them off again on the same pass.
        /// </summary>
        private void UpdateButtons()
        {
            if (!bClose)
            {
                if (nextButton.InvokeRequired || captureButton.InvokeRequired )
                {
                    UpdateButtonsCallback d = new UpdateButtonsCallback(UpdateButtons);
                    this.Invoke(d);    
                }
                bool bIdle = (ucpCom.EngraverState == (int)UCPCom.EngraverStates.INITIALIZING ||
                    ucpCom.EngraverState == (int)UCPCom.EngraverStates.IDLE);
                bool bNotIdle = !bIdle;

                if (!nextButton.InvokeRequired && bDebugMode)
                    nextButton.Enabled = true;

                if (!captureButton.InvokeRequired && bDebugMode)
                    captureButton.Enabled = true;

                if (!nextButton.InvokeRequired)
                {
                    if (bNotIdle && nextButton.Enabled)
                        nextButton.Enabled = false;
                }

                if (!nextButton.InvokeRequired)
                {
                    if (bIdle && !nextButton.Enabled )
                    {
                        if(!bSuspendButtons)
                            nextButton.Enabled = true;
                    }
                }
     
                if (!captureButton.InvokeRequired)
                {
                    if (bNotIdle && captureButton.Enabled)
                        captureButton.Enabled = false;
                }

                if (!captureButton.InvokeRequired)
                {
                    if (bIdle && !captureButton.Enabled )
                    {
                        if(!bSuspendButtons)
                            captureButton.Enabled = true;
                    }
                }
                if (!saveButton.InvokeRequired)
                {
                    // Save lights up only after the last mark has been visited (FidOrder equals
                    // FidCount) and captured (the capture count matches). This method never
                    // disables it; the load step and nextButton_Click do.
                    if (bIdle && !saveButton.Enabled && ucpCom.FidOrder == ucpCom.FidCount && nCaptureCount == ucpCom.FidOrder)
                    {
                        saveButton.Enabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Moves the carriage to the next mark. FidOrder wraps to 0 once it has reached FidCount,
        /// and after the move it is left one higher so that Capture stores into the right slot.
        /// </summary>
        private void nextButton_Click(object sender, System.EventArgs e)
        {
            int nFidOrder = 0;
            bool bTeachLiveVideo = (imaging == null) || (imaging.ImCaptureState == (int)CameraDevice.capState.normal);

            if (bTeachLiveVideo)
                ToggleImage(true);

            if (ucpCom != null)
            {
                nFidOrder = (ucpCom.FidOrder >= ucpCom.FidCount) ? 0 : ucpCom.FidOrder;
                ucpCom.FidOrder = nFidOrder;

                // Targets subtract CameraOffset, the reverse of StoreNewFidLocation, which adds
                // it. After a save the captured positions are used; otherwise the reference
                // positions are.
                FidLoc.X = (bSavedLocations) ? NewFidLoc[nFidOrder * 2] - CameraOffset.X : ucpCom.ReferenceFidLocationX - CameraOffset.X;
                FidLoc.Y = (bSavedLocations) ? NewFidLoc[nFidOrder * 2 + 1] - CameraOffset.Y : ucpCom.ReferenceFidLocationY - CameraOffset.Y;

                // Before saving, marks after the first are shifted by the error measured on the
                // first mark, so the camera lands nearer to them.
                if (!bSavedLocations && nFidOrder > 0)
                {
                    FidLoc.X += Translation.X;
                    FidLoc.Y += Translation.Y;
                }
                strLocationText = "Registration Mark Location X: " + ucpCom.ReferenceFidLocationX +
               "  Y: " + ucpCom.ReferenceFidLocationY;
                ucpCom.GotoXY(FidLoc);
 
                saveButton.Enabled = nFidOrder == ucpCom.FidCount;

                // For example, with FidCount 3, order 2 becomes 3, which is not above 3 and so
                // stays; UpdateButtons then sees FidOrder == FidCount. The next Goto wraps it to 0
                // at the start of this method.
                nFidOrder = (ucpCom.FidCount > 0 && nFidOrder + 1 > ucpCom.FidCount) ? 0 : nFidOrder + 1;
                ucpCom.FidOrder = nFidOrder;
                strCarriageText = "Carriage Location X: " + FidLoc.X + "  Y: " + FidLoc.Y +
                "    Registration Mark: " + nFidOrder;
            }
        }

        /// <summary>
        /// Does nothing while closing or mid-toggle. A snapshot is taken only if one is requested
        /// while video is live, and live video is restarted only if requested while stopped. An
        /// Imaging that reports "No Device" closes the form.
        /// </summary>
        private void ToggleImage(bool bRequestLive)
        {
            // don't update capture device if toggling or closing 
            if (bClose || bToggling)
                return;

            bool bTeachLiveVideo = (imaging == null) || (imaging.ImCaptureState == (int)CameraDevice.capState.normal);

            // if a snapshot is requested while video is live, take a snapshot
            if (!bRequestLive && (!bTeachLiveVideo))
            {
                bToggling = true;
                SnapShot();
            }

            // if liveVideo mode was request
            else
            {
                // if we are in the opposite mode then toggle
                if (bRequestLive)
                {
                    if (bTeachLiveVideo)
                    {
                        bToggling = true;
                        SetLiveVideo();
                        if (imaging.VideoDevice == "No Device")
                            CloseButton1.PerformClick();
                    }
                }
            }
            // Reset on every path, so a switch that returned early does not leave the button
            // locked.
            bToggling = false;
        }

        /// <summary>
        /// Returns false without grabbing when closing, when there is no Imaging, or when the
        /// camera is already stopped on a frame, which prevents a double grab. Otherwise it returns
        /// true, whether or not the grab succeeded.
        /// </summary>
        private bool SnapShot()
        {
            if (bClose)
                return false;

            if (imaging == null)
                return false;

            // assume that if the button has already changed, then avoid double grab.
            if (Camera.CaptureState == (int)CameraDevice.capState.normal)
                return false;

            
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

            bool bSnapShotGood = imaging.Grab(true);
            if (bSnapShotGood)
            {
                newVideoImage = imaging.CapturedImage;
                // Marking the camera stopped is what makes Capture's next press take the
                // live-video branch instead of grabbing again.
                Camera.CaptureState = (int)CameraDevice.capState.normal;

                // draw image to GUI
                DrawPictureBox();
            }
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;

            return true;
        }

        private void BtnUndo_Click(object sender, EventArgs e)
        {
            ucpCom.UndoFidRelocation();
        }

        /// <summary>
        /// Writes the captured marks into UCPCom one by one, setting FidOrder to pick each slot
        /// before its X and Y are assigned, and then sends the whole list. That happens only when
        /// every mark was visited and captured and the first two X values exceed 1000.
        /// </summary>
        private void saveButton_Click(object sender, System.EventArgs e)
        {
            bSavedLocations = true;
            System.Console.Write(" save {0} {1}\n", ucpCom.FidOrder, ucpCom.FidCount);
            if (ucpCom.FidOrder >= ucpCom.FidCount && NewFidLoc[0] > 1000 && NewFidLoc[2] > 1000 && (nCaptureCount >= ucpCom.FidCount))
            {
                for (int n = 0; n < ucpCom.FidCount; n++)
                {
                    if (bDebugMode)
                        System.Console.Write(" Fid X {0} Y {1} \n", NewFidLoc[n * 2], NewFidLoc[n * 2 + 1]);

                    ucpCom.FidOrder = n;
                    ucpCom.ReferenceFidLocationX = NewFidLoc[n * 2];
                    ucpCom.ReferenceFidLocationY = NewFidLoc[n * 2 + 1];
                }
                ucpCom.SetListofFids();
            }
            // The order and the count are reset whether or not the write happened, so a new pass
            // starts from mark 0.
            ucpCom.FidOrder = 0;
            nCaptureCount = 0;
            CameraMessageBox msgBox = new CameraMessageBox();
            int result = msgBox.MessageBoxError("", "Do you want to check capture results?\n", 1);
            // Cancel means the user does not want to check the results, so the form closes; any
            // other answer keeps it open to verify the new locations.
            if (result == (int)System.Windows.Forms.DialogResult.Cancel)
            {
                CloseButton1.PerformClick();
            }

        }

        private void lightBox_CheckedChanged(object sender, System.EventArgs e)
        {
            // Resends the current fiducial type using the SET_FID_INFO packet header.
            ucpCom.SendFidInfo((int)UCPCom.PacketHeader.SET_FID_INFO, ucpCom.FidType);
        }

        /// <summary>
        /// Routes through the header close button so both buttons share one shutdown path.
        /// </summary>
        private void BtnClose_Click(object sender, EventArgs e)
        {
            CloseButton1.PerformClick();
        }

        /// <summary>
        /// bClose is set before anything is disposed so that timer ticks which are already queued
        /// return early. The timer stops before the images and video are released, and the form
        /// closes last.
        /// </summary>
        public void CloseApplication()
        {
            ucpCom.FidOrder = 0;
            bClose = true;
            if (aTimer1 != null && aTimer1.Enabled == true)
            {
                aTimer1.Enabled = false;
                aTimer1.Dispose();
            }
            if (newVideoBitmap != null)
            {
                newVideoBitmap.Dispose();
                newVideoBitmap = null;
            }
            if (newVideoImage != null)
            {
                newVideoImage.Dispose();
                newVideoImage = null;
            }
            if (imaging != null)
            {
                System.Console.Write(" Close teach capture\n");
                if (imaging.State != (int)CameraDevice.videoState.stopped)
                {
                    imaging.Stop();
                }

                imaging.Dispose();

                // Leaves the capture state at normal, so any code that checks this Imaging later
                // sees a stopped view rather than live video.
                imaging.ImCaptureState = (int)CameraDevice.capState.normal;
            }
            this.Close();
        }

        private void CloseButton1_Click(object sender, EventArgs e)
        {
            bClose = true;
            CloseApplication();
        }

        #region Dialog Callback Methods
        /// <summary>
        /// Parameterless delegates used with Invoke to re-run the matching method on the UI thread.
        /// </summary>
        private delegate void UpdateDialogCallback();
        private delegate void SetLiveVideoCallback();
        private delegate void SetDrawPictureBoxCallback();
        private delegate void UpdateButtonsCallback();
        #endregion

        private void TeachLocationForm_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                // The mouse capture is released first so the simulated caption press can start a
                // move of the window.
                ReleaseCapture();
                SendMessage(this.Handle, WM_NCLBUTTONDOWN, HT_CAPTION, 0);
            }
        }
    }
}
