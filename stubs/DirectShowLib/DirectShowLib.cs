// Stand-in for DirectShowLib, the Windows camera API (DirectShow), which no registry serves and
// which cannot run off Windows. It holds only the types and members that src/Capture.cs calls.
// The interfaces and classes are COM types: Mono creates the classes through CoCreateInstance in
// ole32.dll, which is stubs/native/ole32.c (the filter graph, the camera, the sample grabber and
// a renderer that draws nothing). The GUIDs are this stand-in's own, shared with ole32.c.
// The camera sees a picture file: DsDevice lists one camera when the setting CRG_CAMERA_IMAGE
// names the file, and none when it is unset.
using System;
using System.Runtime.InteropServices;

namespace DirectShowLib
{
    /// <summary>
    /// Only Input is defined; the real PinDirection also has Output, with value 1.
    /// </summary>
    public enum PinDirection { Input }
    public enum FilterState { Stopped, Paused, Running }
    /// <summary>
    /// True is 0 here, whereas the real OABool has False as 0 and True as -1, so
    /// put_Visible(OABool.True) passes 0.
    /// </summary>
    public enum OABool { True }
    /// <summary>
    /// Trigger is 1 here; in DirectShowLib it is 8, after FlipHorizontal, FlipVertical and
    /// ExternalTriggerEnable.
    /// </summary>
    public enum VideoControlFlags { Trigger = 1 }

    /// <summary>
    /// These are small bit values, not the Win32 WS_CHILD, WS_CLIPSIBLINGS and WS_CLIPCHILDREN bits
    /// that DirectShowLib's WindowStyle uses.
    /// </summary>
    [Flags]
    public enum WindowStyle { Child = 1, ClipSiblings = 2, ClipChildren = 4 }

    [ComImport, Guid("6d5f0001-2f1c-4b7e-9a3d-510c8e4726b1"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPin
    {
        [PreserveSig] int QueryDirection(out PinDirection direction);
    }

    [ComImport, Guid("6d5f0002-2f1c-4b7e-9a3d-510c8e4726b1"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEnumPins
    {
        // Gives the next pin and 0, or 1 (S_FALSE) after the last; DsFindPin asks for one at a time.
        [PreserveSig] int Next(int count, out IPin pin, IntPtr fetched);
    }

    [ComImport, Guid("6d5f0003-2f1c-4b7e-9a3d-510c8e4726b1"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBaseFilter
    {
        [PreserveSig] int EnumPins(out IEnumPins pins);
        [PreserveSig] int FindPin([MarshalAs(UnmanagedType.LPWStr)] string id, out IPin pin);
    }

    [ComImport, Guid("6d5f000c-2f1c-4b7e-9a3d-510c8e4726b1"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IKsPropertySet
    {
        // Only the pin category (property 0 of the pin set) that DsFindPin.ByCategory reads.
        [PreserveSig] int Get(ref Guid propertySet, int propertyId, out Guid data);
    }

    [ComImport, Guid("6d5f000b-2f1c-4b7e-9a3d-510c8e4726b1"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMediaSample { }

    [ComImport, Guid("6d5f0004-2f1c-4b7e-9a3d-510c8e4726b1"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IFilterGraph2
    {
        [PreserveSig] int AddFilter(IBaseFilter filter, [MarshalAs(UnmanagedType.LPWStr)] string name);
        [PreserveSig] int Connect(IPin from, IPin to);
        [PreserveSig] int AddSourceFilterForMoniker([MarshalAs(UnmanagedType.LPWStr)] string moniker,
            [MarshalAs(UnmanagedType.IUnknown)] object bindContext, [MarshalAs(UnmanagedType.LPWStr)] string name, out IBaseFilter filter);
    }

    [ComImport, Guid("6d5f0005-2f1c-4b7e-9a3d-510c8e4726b1"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMediaControl
    {
        [PreserveSig] int Run();
        [PreserveSig] int Pause();
        [PreserveSig] int Stop();
        [PreserveSig] int StopWhenReady();
        [PreserveSig] int GetState(int msTimeout, out FilterState state);
    }

    [ComImport, Guid("6d5f0006-2f1c-4b7e-9a3d-510c8e4726b1"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVideoWindow
    {
        [PreserveSig] int put_Owner(IntPtr owner);
        [PreserveSig] int put_WindowStyle(WindowStyle style);
        [PreserveSig] int put_Visible(OABool visible);
        [PreserveSig] int SetWindowPosition(int left, int top, int width, int height);
    }

    [ComImport, Guid("6d5f0007-2f1c-4b7e-9a3d-510c8e4726b1"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAMVideoControl
    {
        [PreserveSig] int SetMode(IPin pin, VideoControlFlags mode);
    }

    [ComImport, Guid("6d5f0008-2f1c-4b7e-9a3d-510c8e4726b1"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAMStreamConfig
    {
        [PreserveSig] int GetFormat([MarshalAs(UnmanagedType.LPStruct)] out AMMediaType media);
        [PreserveSig] int SetFormat([In, MarshalAs(UnmanagedType.LPStruct)] AMMediaType media);
    }

    [ComImport, Guid("6d5f0009-2f1c-4b7e-9a3d-510c8e4726b1"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISampleGrabber
    {
        [PreserveSig] int SetMediaType([In, MarshalAs(UnmanagedType.LPStruct)] AMMediaType media);
        [PreserveSig] int GetConnectedMediaType([Out, MarshalAs(UnmanagedType.LPStruct)] AMMediaType media);
        [PreserveSig] int SetBufferSamples([MarshalAs(UnmanagedType.Bool)] bool bufferThem);
        [PreserveSig] int SetOneShot([MarshalAs(UnmanagedType.Bool)] bool oneShot);
        [PreserveSig] int SetCallback(ISampleGrabberCB callback, int whichMethodToCallback);
    }

    [ComImport, Guid("6d5f000a-2f1c-4b7e-9a3d-510c8e4726b1"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISampleGrabberCB
    {
        [PreserveSig] int SampleCB(double SampleTime, IMediaSample pSample);
        [PreserveSig] int BufferCB(double SampleTime, IntPtr pBuffer, int BufferLen);
    }

    [ComImport, Guid("6d5f0020-2f1c-4b7e-9a3d-510c8e4726b1")]
    public class FilterGraph { }

    [ComImport, Guid("6d5f0021-2f1c-4b7e-9a3d-510c8e4726b1")]
    public class SampleGrabber { }

    // The camera has a preview pin, so Capture never builds the smart-tee branch: ole32.c does not
    // serve this class.
    [ComImport, Guid("6d5f0022-2f1c-4b7e-9a3d-510c8e4726b1")]
    public class SmartTee { }

    [ComImport, Guid("6d5f0023-2f1c-4b7e-9a3d-510c8e4726b1")]
    public class VideoRendererDefault { }

    /// <summary>
    /// Only four fields; the real AMMediaType also has fixed-size and temporal-compression flags, a
    /// sample size, an unknown pointer and a format size, so its layout differs.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class AMMediaType
    {
        public Guid majorType;
        public Guid subType;
        public Guid formatType;
        public IntPtr formatPtr;
    }

    /// <summary>
    /// Starts at Width and stops at BitCount, while the real header begins with its size and has
    /// planes, compression and more; the real VideoInfoHeader also puts rectangles, rates and frame
    /// time ahead of BmiHeader.
    /// </summary>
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

    public static class MediaType { public static readonly Guid Video = new Guid("6d5f0030-2f1c-4b7e-9a3d-510c8e4726b1"); }
    public static class MediaSubType { public static readonly Guid RGB24 = new Guid("6d5f0031-2f1c-4b7e-9a3d-510c8e4726b1"); }
    public static class FormatType { public static readonly Guid VideoInfo = new Guid("6d5f0032-2f1c-4b7e-9a3d-510c8e4726b1"); }
    public static class FilterCategory { public static readonly Guid VideoInputDevice = new Guid("6d5f0033-2f1c-4b7e-9a3d-510c8e4726b1"); }

    public static class PinCategory
    {
        public static readonly Guid Capture = new Guid("6d5f0034-2f1c-4b7e-9a3d-510c8e4726b1");
        public static readonly Guid Preview = new Guid("6d5f0035-2f1c-4b7e-9a3d-510c8e4726b1");
        public static readonly Guid Still = new Guid("6d5f0036-2f1c-4b7e-9a3d-510c8e4726b1");
    }

    public class DsDevice
    {
        public string Name { get; private set; }

        // The camera's moniker: the picture file it sees.
        public string Mon { get; private set; }

        public static DsDevice[] GetDevicesOfCat(Guid category)
        {
            string picture = Environment.GetEnvironmentVariable("CRG_CAMERA_IMAGE");
            if (category != FilterCategory.VideoInputDevice || string.IsNullOrEmpty(picture))
                return new DsDevice[0];
            return new[] { new DsDevice { Name = "Videology USB-C Camera", Mon = picture } };
        }
    }

    public static class DsFindPin
    {
        private static Guid PinPropertySet = new Guid("6d5f0037-2f1c-4b7e-9a3d-510c8e4726b1");

        public static IPin ByCategory(IBaseFilter filter, Guid category, int index)
        {
            return Find(filter, index, pin =>
            {
                IKsPropertySet properties = pin as IKsPropertySet;
                Guid pinCategory;
                return properties != null && properties.Get(ref PinPropertySet, 0, out pinCategory) == 0 && pinCategory == category;
            });
        }

        public static IPin ByDirection(IBaseFilter filter, PinDirection direction, int index)
        {
            return Find(filter, index, pin =>
            {
                PinDirection pinDirection;
                return pin.QueryDirection(out pinDirection) == 0 && pinDirection == direction;
            });
        }

        public static IPin ByName(IBaseFilter filter, string name)
        {
            IPin pin;
            return filter.FindPin(name, out pin) == 0 ? pin : null;
        }

        // The index-th pin of the filter that fits, or null.
        private static IPin Find(IBaseFilter filter, int index, Func<IPin, bool> fits)
        {
            IEnumPins pins;
            IPin pin;
            if (filter.EnumPins(out pins) != 0)
                return null;
            while (pins.Next(1, out pin, IntPtr.Zero) == 0)
            {
                if (fits(pin) && index-- == 0)
                    return pin;
            }
            return null;
        }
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
