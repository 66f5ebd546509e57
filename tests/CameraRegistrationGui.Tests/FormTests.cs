/*
 * Drives TeachLocationForm as Program.Main opens it, pressing its private buttons and reading its
 * labels by reflection. Machine.Wait pumps messages while the form's polling and the engraver's
 * moves catch up. Expected points come from Machine.Job: marks at (5000, 4000), (15000, 4000) and
 * (15000, 12000), camera offset (1360, -50) and pixel sizes 0.745 and 0.833.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace CameraRegistrationGui.Tests
{
    /// <summary>The Teach Registration Locations window, opened as Program.Main opens it.</summary>
    public class FormTests
    {
        private static TeachLocationForm Open(Machine machine, bool withTemplate = true)
        {
            List<string> dialogs;
            return Open(machine, withTemplate, out dialogs);
        }

        private static TeachLocationForm Open(Machine machine, bool withTemplate, out List<string> dialogs)
        {
            // An all-black 20 x 20 fiducial3.bmp counts as the job's mark template. Without it the
            // form reports missing mark information and closes, which the second test checks.
            if (withTemplate)
                Machine.SaveImage(machine.Ils("fiducial3.bmp"), 20, 20, (x, y) => 0);
            // Waits for the engraver connection before building the form, as Program.Main does.
            Assert.True(Machine.Wait(() => machine.Ucp.Ready));
            var camera = new CameraDevice { VideoWidth = 704, VideoHeight = 480, VideoBitsPerPixel = 8, VideoDeviceName = "Videology USB-C Camera" };
            // Program.Main passes the ULSILS folder from GetPELVEBEXDirectory here; the tests pass
            // an empty string.
            var form = new TeachLocationForm(new Point(0, 0), camera, "", machine.Ucp);
            // Show runs under AnswerDialogs, so a CameraMessageBox opened while the form loads is
            // answered OK and its text is returned.
            dialogs = Machine.AnswerDialogs(form.Show);
            return form;
        }

        // The camera sees a 704 x 480 picture with the job's mark template centred at (300, 280),
        // an offset of (52, -40) from the view's centre.
        private static TeachLocationForm OpenWithCamera(Machine machine)
        {
            // The template is the same noise texture as the mark in camera.bmp, centred in its 30
            // x 30 frame, so the search can find it.
            Machine.SaveImage(machine.Ils("fiducial3.bmp"), 30, 30, MarkFindingTests.MarkAt(15, 15, 0));
            Machine.SaveImage(Path.Combine(machine.Data, "camera.bmp"), 704, 480, MarkFindingTests.MarkAt(300, 280, 0));
            Environment.SetEnvironmentVariable("CRG_CAMERA_IMAGE", Path.Combine(machine.Data, "camera.bmp"));
            return Open(machine, false);
        }

        private static void GotoAndCapture(Machine machine, TeachLocationForm form, Point carriage)
        {
            // Each Next click sends the carriage to the following mark less the camera offset. The
            // wait lets the move finish before the grab.
            Click(form, "nextButton");
            Assert.True(Machine.Wait(() => machine.Ucp.CarriageLocationX == carriage.X && machine.Ucp.CarriageLocationY == carriage.Y));
            Click(form, "captureButton");
        }

        private static void Click(TeachLocationForm form, string button)
        {
            Machine.Field<Button>(form, button).PerformClick();
            Application.DoEvents();
        }

        [Fact]
        public void StartShowsHeaderStatusAndButtonsByEngraverState()
        {
            using (var machine = new Machine())
            {
                var form = Open(machine);
                Assert.Equal("Teach Registration Locations", Machine.Field<Label>(form, "headerLabel").Text);
                // The status text comes from the form's polling, so the test waits for it rather
                // than reading it once.
                Assert.True(Machine.Wait(() => Machine.Field<Label>(form, "statusLabel1").Text == "State: IDLE  Status: MachineOK"));
                var next = Machine.Field<Button>(form, "nextButton");
                Assert.True(Machine.Wait(() => next.Enabled));

                // Starting a job puts the engraver in ENGRAVING, and the form then disables Next.
                Assert.True(machine.Ucp.Start());
                Assert.True(Machine.Wait(() => !next.Enabled && Machine.Field<Label>(form, "statusLabel1").Text == "State: ENGRAVING"));
                Click(form, "BtnClose");
            }
        }

        [Fact]
        public void StartWithoutMarkTemplateShowsErrorAndCloses()
        {
            using (var machine = new Machine())
            {
                List<string> texts;
                var form = Open(machine, false, out texts);
                Assert.Contains("No registration mark information,\nexit and follow registration mark setup\n", texts);
                Assert.True(Machine.Wait(() => form.IsDisposed));
            }
        }

        [Fact]
        public void GotoMovesToEachMarkLessCameraOffset()
        {
            using (var machine = new Machine())
            {
                var form = OpenWithCamera(machine);
                // Each target is the mark less CameraOffset (1360, -50): 5000 - 1360 = 3640 and
                // 4000 + 50 = 4050, and 13640 and 12050 for the later marks.
                var expected = new[] { new Point(3640, 4050), new Point(13640, 4050), new Point(13640, 12050) };
                for (int n = 0; n < 3; n++)
                {
                    Click(form, "nextButton");
                    Assert.True(Machine.Wait(() => machine.Ucp.CarriageLocationX == expected[n].X && machine.Ucp.CarriageLocationY == expected[n].Y));
                }
                Assert.Equal("Carriage Location X: 13640  Y: 12050    Registration Mark: 3", Machine.Field<Label>(form, "carriageLabel1").Text);
                Assert.Equal("Registration Mark Location X: 15000  Y: 12000", Machine.Field<Label>(form, "fidLocationLabel1").Text);
                Click(form, "BtnClose");
            }
        }

        [Fact]
        public void CaptureLocationGrabsTheCameraAndShowsTheMarksNewLocation()
        {
            using (var machine = new Machine())
            {
                var form = OpenWithCamera(machine);
                GotoAndCapture(machine, form, new Point(3640, 4050));
                // Capture saves the grab as snapshot.bmp. In the asserted result each pixel shift
                // is cut to whole units before adding: 52 * 0.745 = 38.74 gives 38, and 40 * 0.833
                // = 33.32 gives 33.
                Assert.True(File.Exists(machine.Ils("snapshot.bmp")));
                // Carriage 3640 + camera offset 1360 + 52 * 0.745; 4050 - 50 - 40 * 0.833.
                Assert.True(Machine.Wait(() => Machine.Field<Label>(form, "newFiducialLocation1").Text == "New registration mark X: 5038  Y: 3967"));
                Click(form, "BtnClose");
            }
        }

        [Fact]
        public void SaveSendsTheCapturedLocationsToTheEngraver()
        {
            using (var machine = new Machine())
            {
                // A mark order left over from an earlier job run does not size the window's marks.
                machine.Ucp.FidOrder = 2;
                // GotoAndCapture waits for targets already moved by the first shift: 13640 + 38 =
                // 13678 and 4050 - 33 = 4017.
                var form = OpenWithCamera(machine);
                // The first mark's shift of (38, -33) carries on to the later marks.
                foreach (var carriage in new[] { new Point(3640, 4050), new Point(13678, 4017), new Point(13678, 12017) })
                    GotoAndCapture(machine, form, carriage);
                var save = Machine.Field<Button>(form, "saveButton");
                Assert.True(Machine.Wait(() => save.Enabled));

                // Save asks exactly one question, which is answered OK; any other dialog would
                // break this array comparison.
                var texts = Machine.AnswerDialogs(save.PerformClick);
                Assert.Equal(new[] { "Do you want to check capture results?\n" }, texts);
                var ucp = machine.Ucp;
                // RequestRegInfo reloads the marks from the engraver, and FidOrder picks which
                // mark the Reference fields report.
                ucp.RequestRegInfo();
                // Each saved mark is carriage plus camera offset plus the (38, -33) shift: 13678 +
                // 1360 + 38 = 15076 and 4017 - 50 - 33 = 3934.
                var expected = new[] { new Point(5038, 3967), new Point(15076, 3934), new Point(15076, 11934) };
                for (int n = 0; n < 3; n++)
                {
                    ucp.FidOrder = n;
                    Assert.Equal(expected[n], new Point(ucp.ReferenceFidLocationX, ucp.ReferenceFidLocationY));
                }
                Click(form, "BtnClose");
            }
        }

        [Fact]
        public void EngraversMarkEventsAreAnsweredWithGrabsFromTheLiveCamera()
        {
            using (var machine = new Machine())
            {
                var form = OpenWithCamera(machine);
                var ucp = machine.Ucp;
                // The form answers the job's mark requests by grabbing camera.bmp. The offset (52,
                // -40) is the centre (352, 240) less the mark at (300, 280).
                Assert.True(ucp.Start());
                Assert.True(Machine.Wait(() => ucp.EngraverState == (int)State.ENGRAVING));
                Assert.True(Machine.Wait(() => ucp.EngraverState == (int)State.IDLE));
                Assert.Equal(new Point(52, -40), ucp.FidOffset);
                Assert.True(File.Exists(machine.Ils("snapshot.bmp")));
                Click(form, "BtnClose");
            }
        }

        [Fact]
        public void UndoRestoresTheEngraversMarks()
        {
            using (var machine = new Machine())
            {
                var form = Open(machine);
                var ucp = machine.Ucp;
                // This writes 9000 into the engraver's first mark. Undo then puts back the job's
                // 5000.
                ucp.FidOrder = 0;
                ucp.ReferenceFidLocationX = 9000;
                Assert.True(ucp.SetListofFids());
                ucp.RequestRegInfo();
                Assert.Equal(9000, ucp.ReferenceFidLocationX);

                Click(form, "BtnUndo");
                ucp.RequestRegInfo();
                Assert.Equal(5000, ucp.ReferenceFidLocationX);
                Click(form, "BtnClose");
            }
        }

        [Fact]
        public void CloseStopsTheTimerAndClosesTheWindow()
        {
            using (var machine = new Machine())
            {
                var form = Open(machine);
                Click(form, "BtnClose");
                Assert.True(form.IsDisposed);
                // aTimer1 is a private static field, so it is read from the type with a null
                // target. It must be off once the form has closed.
                var timer = (System.Timers.Timer)typeof(TeachLocationForm).GetField("aTimer1", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                Assert.False(timer.Enabled);
            }
        }
    }
}
