using System.Drawing;
using Xunit;

namespace CameraRegistrationGui.Tests
{
    /// <summary>The Imaging helpers the window uses to show a snapshot.</summary>
    public class ImagingTests
    {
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
                Assert.Same(target, imaging.ResizeProportionally(red, target, 8, 8));
                Assert.Equal(Color.Red.ToArgb(), target.GetPixel(6, 6).ToArgb());

                fore.SetPixel(1, 1, Color.Blue);
                using (var g = Graphics.FromImage(fore))
                    g.FillRectangle(Brushes.Blue, 4, 0, 4, 8);
                imaging.BlendImages(target, fore, red, 8, 8);
                Assert.Equal(Color.Red.ToArgb(), target.GetPixel(1, 6).ToArgb());
                Assert.Equal(Color.Blue.ToArgb(), target.GetPixel(6, 6).ToArgb());
            }
        }
    }
}
