/*
 * Shared definitions for the camera registration program: constants for rotated template matching,
 * and enums for capture quality, graph, run, machine and job states and fiducial kinds. It also
 * holds two small records, one for template results and one for camera settings. Several enums
 * take their values from other enums, so casting between them keeps the same number.
 */
using System;
using DirectShowLib;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace CameraRegistrationGui
{
    public struct RegistrationTemplateDefs
    {
        /// <summary>
        /// Static, so one value is shared by every use of the struct, and changing it changes it
        /// everywhere.
        /// </summary>
        public static bool MultipleRotTemplates = false;
        public const int Interations = 10;
        /// <summary>
        /// Degrees added per rotation step; RotationAngle multiplies the step count by this value.
        /// </summary>
        public const double AngleIncrements = 0.25;
    }

    internal enum CaptureThreshold
    {
        FAILED = 12,
        MARGINAL = 18,
        ACCEPTABLE = 30,
        QUALITY = 40
    }

    public enum GraphFilterState
    {
        Default = 0,
        Run,
        Pause,
        Stop,
        Closed
    }
    public enum RunMode
    {
        Default = 0,
        Run,
        Pause,
        Test
    }
    public enum CaptureState
    {
        Processing = 0,
        Processfailed,
        FoundBlob,
        FoundFiducial,
        FoundPartialFid,
        Still,
        Live,
        Capturing,
        Off,
        FOUND,
        HIGH_FOUND,
        LOW_FOUND,
        NOT_FOUND
    }

    /// <summary>
    /// Values are set explicitly and skip numbers, so casting an integer that falls in a gap, such
    /// as 5, gives a value with no name.
    /// </summary>
    public enum Abort
    {
        MachineOK = 0,
        TopDoor = 1,
        LowBattery = 2,
        FireAlarm = 3,
        Filter = 4,
        Power = 8,
        AirAssistFault = 9,
        AirPressureLow = 10,
        RightDoor = 19,
        RearDoor = 17,
        LeftDoor = 18
    }
    public enum RemoteEvents
    {
        NoEvent = 0,
        JobComplete,		//1
        DoorChanged,		//2
        FileFound,			//3
        DxfImported,		//4
        PipeConnected,		//5
        PipeDisconnected,	//6
        JobAbort,			//7
        FastMatch,          //8
        Match,              //9
        Find,               //10
        FidLocated,         //11
        CameraCal,          //12
        TakeSnapShot        //13
    }
    public enum State
    {
        IDLE = 0,
        PAUSED,
        INITIAL,
        HOMING,
        MANUALMOTION,
        ENGRAVING,
        AUTOFOCUS,
        QUIT,
        JOBESTIMATE,
        PROCESSJOB,
        JOBCOMPLETE,
        ABORT,
        PREENGRAVING,
        STATE_TESTING,	//13
        UNKNOWN			//Trap to catch to unkown or unset states (OEM)
    }
    public enum CropLoc
    {
        CropTop = 0,
        CropBottom,
        CropRight,
        CropLeft,
        CropBoxMove
    }
    public enum FiducialTypes
    {
        SolidCircle = 0,
        Circle,
        Target,
        Cross,
        /// <summary>
        /// Each dark-background kind is its plain kind plus 4; for example, Circle is 1 and
        /// DkBCircle is 5.
        /// </summary>
        DkBSolidCircle = 4,
        DkBCircle,
        DkBTarget,
        DkBCross,
        GenCameraFid,
        CameraFid,
        Taught = 10,
        Default = 11
    };
    public enum RegistrationFiducialTypes
    {
        /// <summary>
        /// Values come from FiducialTypes: IMAGE_PATTERN is 8, PART_CLASSIFIER is 9 and
        /// FIDUCIAL_NOT_ASSIGNED is 11, so a cast between the two enums keeps the kind.
        /// </summary>
        IMAGE_PATTERN = FiducialTypes.GenCameraFid,
        PART_CLASSIFIER = FiducialTypes.CameraFid,
        FIDUCIAL_NOT_ASSIGNED = FiducialTypes.Default
    }
    public class RegistratoinTemplateRecord
    {
        public uint Count;
        public int Result;
        public double Angle;
        public int[] Offset;

        // Rotated template number count is turned by count steps of AngleIncrements.
        public static double RotationAngle(uint count)
        {
            // The uint is converted to double before the multiply, so count 8 gives 8 × 0.25 = 2.0
            // with no integer truncation.
            return count * RegistrationTemplateDefs.AngleIncrements;
        }
    }
    public struct CameraDevice
    {
        public int VideoDeviceNum;
        public int VideoWidth;
        public int VideoHeight;
        public short VideoBitsPerPixel;
        public long JPEGQuality;
        public String VideoDeviceName;
        public String IniPath;
        public int CaptureState;

        /// <summary>
        /// Members alias CaptureState, so normal is 5 and live is 6, and either can be cast to
        /// CaptureState or stored in the int CaptureState field.
        /// </summary>
        public enum capState
        {
            normal = CameraRegistrationGui.CaptureState.Still,
            live = CameraRegistrationGui.CaptureState.Live
        }
        public enum videoState
        {
            stopped = GraphFilterState.Stop
        }
    }
}
