using System.Collections.Generic;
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
            if (withTemplate)
                Machine.SaveImage(machine.Ils("fiducial3.bmp"), 20, 20, (x, y) => 0);
            Assert.True(Machine.Wait(() => machine.Ucp.Ready));
            var camera = new CameraDevice { VideoWidth = 704, VideoHeight = 480, VideoBitsPerPixel = 8, VideoDeviceName = "Videology USB-C Camera" };
            var form = new TeachLocationForm(new Point(0, 0), camera, "", machine.Ucp);
            dialogs = Machine.AnswerDialogs(form.Show);
            return form;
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
                Assert.True(Machine.Wait(() => Machine.Field<Label>(form, "statusLabel1").Text == "State: IDLE  Status: MachineOK"));
                var next = Machine.Field<Button>(form, "nextButton");
                Assert.True(Machine.Wait(() => next.Enabled));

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
                var form = Open(machine);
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
        public void UndoRestoresTheEngraversMarks()
        {
            using (var machine = new Machine())
            {
                var form = Open(machine);
                var ucp = machine.Ucp;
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
                var timer = (System.Timers.Timer)typeof(TeachLocationForm).GetField("aTimer1", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                Assert.False(timer.Enabled);
            }
        }
    }
}
