// Stand-in for DirectShowLib, the Windows camera API (DirectShow), which no registry serves and
// which cannot run off Windows. It holds only the types and members that src/Capture.cs calls.
// This machine has no video input device: DsDevice.GetDevicesOfCat lists none, so Capture never
// builds a graph, and the graph members below are declarations with no machine behind them.
using System;
using System.Runtime.InteropServices;

namespace DirectShowLib
{
    public enum PinDirection { Input }
    public enum FilterState { Stopped, Paused, Running }
    public enum OABool { True }
    public enum VideoControlFlags { Trigger }

    [Flags]
    public enum WindowStyle { Child = 1, ClipSiblings = 2, ClipChildren = 4 }

    public interface IPin { }
    public interface IBaseFilter { }
    public interface IMediaSample { }

    public interface IFilterGraph2
    {
        int AddFilter(IBaseFilter filter, string name);
        int Connect(IPin from, IPin to);
        int AddSourceFilterForMoniker(object moniker, object bindContext, string name, out IBaseFilter filter);
    }

    public interface IMediaControl
    {
        int Run();
        int Pause();
        int Stop();
        int StopWhenReady();
        int GetState(int msTimeout, out FilterState state);
    }

    public interface IVideoWindow
    {
        int put_Owner(IntPtr owner);
        int put_WindowStyle(WindowStyle style);
        int put_Visible(OABool visible);
        int SetWindowPosition(int left, int top, int width, int height);
    }

    public interface IAMVideoControl
    {
        int SetMode(IPin pin, VideoControlFlags mode);
    }

    public interface IAMStreamConfig
    {
        int GetFormat(out AMMediaType media);
        int SetFormat(AMMediaType media);
    }

    public interface ISampleGrabber
    {
        int SetMediaType(AMMediaType media);
        int GetConnectedMediaType(AMMediaType media);
        int SetBufferSamples(bool bufferThem);
        int SetOneShot(bool oneShot);
        int SetCallback(ISampleGrabberCB callback, int whichMethodToCallback);
    }

    public interface ISampleGrabberCB
    {
        int SampleCB(double SampleTime, IMediaSample pSample);
        int BufferCB(double SampleTime, IntPtr pBuffer, int BufferLen);
    }

    public class FilterGraph { }
    public class SampleGrabber { }
    public class SmartTee { }
    public class VideoRendererDefault { }

    public class AMMediaType
    {
        public Guid majorType;
        public Guid subType;
        public Guid formatType;
        public IntPtr formatPtr;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BitmapInfoHeader
    {
        public int Width;
        public int Height;
        public short BitCount;
    }

    [StructLayout(LayoutKind.Sequential)]
    public class VideoInfoHeader
    {
        public BitmapInfoHeader BmiHeader;
    }

    public static class MediaType { public static readonly Guid Video = Guid.NewGuid(); }
    public static class MediaSubType { public static readonly Guid RGB24 = Guid.NewGuid(); }
    public static class FormatType { public static readonly Guid VideoInfo = Guid.NewGuid(); }
    public static class FilterCategory { public static readonly Guid VideoInputDevice = Guid.NewGuid(); }

    public static class PinCategory
    {
        public static readonly Guid Capture = Guid.NewGuid();
        public static readonly Guid Preview = Guid.NewGuid();
        public static readonly Guid VideoPort = Guid.NewGuid();
    }

    public class DsDevice
    {
        public string Name { get; private set; }
        public object Mon { get; private set; }

        // No video input device is attached to this machine.
        public static DsDevice[] GetDevicesOfCat(Guid category)
        {
            return new DsDevice[0];
        }
    }

    public static class DsFindPin
    {
        public static IPin ByCategory(IBaseFilter filter, Guid category, int index) { return null; }
        public static IPin ByDirection(IBaseFilter filter, PinDirection direction, int index) { return null; }
        public static IPin ByName(IBaseFilter filter, string name) { return null; }
    }

    public static class DsError
    {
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
        public static void FreeAMMediaType(AMMediaType media)
        {
            if (media != null && media.formatPtr != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(media.formatPtr);
                media.formatPtr = IntPtr.Zero;
            }
        }
    }
}
