/*
 * Checks FileUtilities in a temporary Machine folder with no engraver polling. It covers how
 * zoom.ini coordinates become mark pixel points, how camera.ini records whether DsDevice lists a
 * camera, and how the single-instance mutex stays held until CloseTheHandle.
 */
using System.Drawing;
using System.IO;
using Xunit;

namespace CameraRegistrationGui.Tests
{
    /// <summary>FileUtilities' settings files and single-instance check.</summary>
    public class FileUtilitiesTests
    {
        [Fact]
        public void ZoomIniGivesMarkPixelLocations()
        {
            using (var machine = new Machine(connect: false))
            {
                var files = new FileUtilities();
                Assert.Equal(Point.Empty, files.GetFiducialPixLocations(0));
                File.WriteAllText(Path.Combine(machine.Data, "ULSDAT", "zoom.ini"), "[COORDS]\r\n1=352,240\r\n2=100,-20\r\n");
                // Index 0 reads key 1, so keys are one-based, and index 2 finds no key 3 and gives
                // Point.Empty again.
                Assert.Equal(new Point(352, 240), files.GetFiducialPixLocations(0));
                Assert.Equal(new Point(100, -20), files.GetFiducialPixLocations(1));
                Assert.Equal(Point.Empty, files.GetFiducialPixLocations(2));
            }
        }

        [Fact]
        public void CameraIniSaysWhetherTheCameraIsAttached()
        {
            using (var machine = new Machine(connect: false))
            {
                var path = Path.Combine(machine.Data, "ULSDAT", "camera.ini");
                new FileUtilities().WriteCameraDeviceIni(false);
                // Machine clears CRG_CAMERA_IMAGE, so no camera is listed and only Camera=0 is
                // written.
                Assert.Equal("[SETTINGS]\nCamera=0\n", File.ReadAllText(path));

                System.Environment.SetEnvironmentVariable("CRG_CAMERA_IMAGE", machine.Ils("fiducial3.bmp"));
                new FileUtilities().WriteCameraDeviceIni(false);
                // The name is the one DsDevice reports, and Version is the Settings default 1.0.0.
                Assert.Equal("[SETTINGS]\nCamera=1\nCameraName=Videology USB-C Camera\nVersion=1.0.0\n", File.ReadAllText(path));
            }
        }

        [Fact]
        public void SingleInstanceMutexIsHeldUntilClosed()
        {
            var files = new FileUtilities();
            Assert.False(files.IsApiAlreadyRunning());
            var other = FileUtilities.CreateMutex(System.IntPtr.Zero, false, "TheCameraRegistrationGui");
            // 183 is the Win32 ERROR_ALREADY_EXISTS: the mutex IsApiAlreadyRunning made is still
            // open.
            Assert.Equal(183u, FileUtilities.GetLastError());
            FileUtilities.CloseHandle(other);

            files.CloseTheHandle();
            other = FileUtilities.CreateMutex(System.IntPtr.Zero, false, "TheCameraRegistrationGui");
            // After CloseTheHandle the name is free, so CreateMutex makes a new one and the error
            // is 0.
            Assert.Equal(0u, FileUtilities.GetLastError());
            FileUtilities.CloseHandle(other);
        }
    }
}
