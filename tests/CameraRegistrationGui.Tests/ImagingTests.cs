/*
 * Tests Imaging against plain bitmaps and the camera picture named by CRG_CAMERA_IMAGE. Grab fails
 * while no picture is set and succeeds once one is, keeping the frame in CapturedImage and handing
 * it back through DrawStillImage. ResizeProportionally and BlendImages draw into the target bitmap
 * they are given.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace CameraRegistrationGui.Tests
{
    /// <summary>The Imaging helpers the window uses to show a snapshot.</summary>
    public class ImagingTests
    {
        [Fact]
        public void GrabTakesAStillOnlyFromAnAttachedCameraAndSavesIt()
        {
            using (var machine = new Machine(connect: false))
            using (var view = new PictureBox())
            {
                var camera = new CameraDevice { VideoWidth = 701, VideoHeight = 480, VideoBitsPerPixel = 8,
                    VideoDeviceName = "Videology USB-C Camera", IniPath = Path.Combine(machine.Data, "ULSILS") + "/" };
                // Machine cleared CRG_CAMERA_IMAGE, so DsDevice lists no camera and Grab returns
                // false.
                Assert.False(new Imaging(camera, view).Grab(true));

                // 701 pixels of 3 bytes: the camera pads each row by a byte.
                Machine.SaveImage(Path.Combine(machine.Data, "camera.bmp"), 701, 480, (x, y) => x == 600 ? 0 : 255);
                Environment.SetEnvironmentVariable("CRG_CAMERA_IMAGE", Path.Combine(machine.Data, "camera.bmp"));
                var imaging = new Imaging(camera, view);
                Assert.True(imaging.Grab(true));
                // The black column at x = 600 must come back in place, which shows the padded rows
                // were unpacked at the right width.
                Assert.Equal(Color.Black.ToArgb(), ((Bitmap)imaging.CapturedImage).GetPixel(600, 0).ToArgb());

                Image still = null;
                Assert.True(imaging.DrawStillImage(ref still));
                // The still has the camera's 701 x 480 size, not a padded width.
                Assert.Equal(new Size(701, 480), still.Size);
                Assert.Equal(Color.Black.ToArgb(), ((Bitmap)still).GetPixel(600, 0).ToArgb());
            }
        }

        [Fact]
        public void ResizeAndBlendDrawIntoTheGivenBitmaps()
        {
            var camera = new CameraDevice { VideoWidth = 704, VideoHeight = 480, VideoDeviceName = "Videology USB-C Camera" };
            var imaging = new Imaging(camera, null);
            using (var red = new Bitmap(4, 4))
            using (var fore = new Bitmap(8, 8))
            using (var target = new Bitmap(8, 8))
            {
                using (var g = Graphics.FromImage(red))
                    g.Clear(Color.Red);
                // The same target object comes back; the 4 x 4 red square stretched to 8 x 8 fills
                // it, so (6, 6) is red.
                Assert.Same(target, imaging.ResizeProportionally(red, target, 8, 8));
                Assert.Equal(Color.Red.ToArgb(), target.GetPixel(6, 6).ToArgb());

                fore.SetPixel(1, 1, Color.Blue);
                using (var g = Graphics.FromImage(fore))
                    g.FillRectangle(Brushes.Blue, 4, 0, 4, 8);
                // fore is transparent except for pixel (1, 1) and its blue right half. The target
                // shows the red background at (1, 6) and blue at (6, 6).
                imaging.BlendImages(target, fore, red, 8, 8);
                Assert.Equal(Color.Red.ToArgb(), target.GetPixel(1, 6).ToArgb());
                Assert.Equal(Color.Blue.ToArgb(), target.GetPixel(6, 6).ToArgb());
            }
        }
    }
}
