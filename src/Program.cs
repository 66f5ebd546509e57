using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace CameraRegistrationGui
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            FileUtilities fileUtilities = new FileUtilities();
            if (fileUtilities.IsApiAlreadyRunning())
                return;

            fileUtilities.WriteCameraDeviceIni(false);

            // The form reads the job's marks only when the engraver is already connected and
            // ready, so give the status poll time to get there.
            UCPCom ucpCom = new UCPCom();
            for (int n = 0; n < 60 && !ucpCom.Ready; n++)
                Thread.Sleep(100);

            CameraDevice camera = new CameraDevice();
            camera.VideoDeviceNum = 0;
            camera.VideoWidth = 704;
            camera.VideoHeight = 480;
            camera.VideoBitsPerPixel = 8;
            camera.VideoDeviceName = "Videology USB-C Camera";

            Application.Run(new TeachLocationForm(new Point(0, 0), camera,
                fileUtilities.GetPELVEBEXDirectory("ULSILS", null), ucpCom));
            fileUtilities.CloseTheHandle();
        }
    }
}
