/*
 * Tests UCPCom against the engraver reached through Machine, whose constructor takes a job text
 * such as Machine.Job, optionally edited or extended, that shapes the engraver's answers. State
 * changes arrive asynchronously, so most tests poll EngraverState with Machine.Wait until it
 * reaches a State value, then check which commands are accepted in that state. Other tests cover
 * abort-code names, reconnecting after a failed device-info update, the per-fiducial offset loop
 * of a job, EventListener rules driven by hand, and registration and pixel data read back from the
 * engraver.
 */
using System.Drawing;
using Xunit;

namespace CameraRegistrationGui.Tests
{
    /// <summary>UCPCom's engraver link, job control, moves and registration data against the engraver stand-in.</summary>
    public class UcpComTests
    {
        [Theory]
        [InlineData(1, "TopDoor")]
        [InlineData(5, "ABORT")]
        public void AbortCodeGivesAbortAndItsName(int code, string name)
        {
            // Appending an AbortCode key to the job text drives the engraver into ABORT. The
            // theory expects code 1 to be named "TopDoor" and code 5 "ABORT".
            using (var machine = new Machine(Machine.Job + "AbortCode=" + code + "\n"))
            {
                Assert.True(Machine.Wait(() => machine.Ucp.EngraverState == (int)State.ABORT));
                Assert.False(machine.Ucp.Ready);
                Assert.Equal(name, machine.Ucp.strAbortCode);
            }
        }

        [Fact]
        public void FailedDeviceInfoUpdateReconnects()
        {
            using (var machine = new Machine())
            {
                machine.Ucp.Disconnect();
                // With the pipe dropped, the static update fails once. The wait loop repeats it
                // until it succeeds and the pipe reports connected again, so a retried update is
                // expected to reconnect on its own.
                Assert.False(UCPCom.UpdateDeviceInfo());
                Assert.True(Machine.Wait(() => UCPCom.UpdateDeviceInfo() && machine.Ucp.PipeConnected));
            }
        }

        [Fact]
        public void JobRunSendsAnOffsetPerMarkThenCompletes()
        {
            using (var machine = new Machine())
            {
                var ucp = machine.Ucp;
                // The template is an all-black 10x10 image, and the snapshot is a 40x30 white
                // image with a black block at x 21..29 and y 6..14, giving the match something to
                // find.
                Machine.SaveImage(machine.Ils("fiducial3.bmp"), 10, 10, (x, y) => 0);
                Machine.SaveImage(machine.Ils("snapshot.bmp"), 40, 30, (x, y) => x > 20 && x < 30 && y > 5 && y < 15 ? 0 : 255);
                ucp.RequestRegInfo();
                // FidOrder starts at 0. Each offset request should advance it to 1, then 2, then
                // wrap to 0 across the three marks, after which the job falls back to IDLE.
                ucp.FidOrder = 0;
                Assert.True(Machine.Wait(() => ucp.EngraverState == (int)State.IDLE));
                Assert.True(ucp.Start());
                Assert.True(Machine.Wait(() => ucp.EngraverState == (int)State.ENGRAVING));
                foreach (int next in new[] { 1, 2, 0 })
                {
                    Assert.True(ucp.FastMatchFiducialOffsetRequest(ucp.FidType));
                    Assert.True(Machine.Wait(() => ucp.FidOrder == next));
                }
                Assert.True(Machine.Wait(() => ucp.EngraverState == (int)State.IDLE));
            }
        }

        [Fact]
        public void PauseAndResumeOnlyFromTheirStates()
        {
            using (var machine = new Machine())
            {
                var ucp = machine.Ucp;
                Assert.True(Machine.Wait(() => ucp.EngraverState == (int)State.IDLE));
                // In IDLE neither Pause nor Resume is accepted. While ENGRAVING, Start and Resume
                // are refused, and while PAUSED a second Pause is refused.
                Assert.False(ucp.Pause());
                Assert.False(ucp.Resume());
                Assert.True(ucp.Start());
                Assert.True(Machine.Wait(() => ucp.EngraverState == (int)State.ENGRAVING));
                Assert.False(ucp.Start());
                Assert.False(ucp.Resume());
                Assert.True(ucp.Pause());
                Assert.True(Machine.Wait(() => ucp.EngraverState == (int)State.PAUSED));
                Assert.False(ucp.Pause());
                Assert.True(ucp.Resume());
                Assert.True(Machine.Wait(() => ucp.EngraverState == (int)State.ENGRAVING));
            }
        }

        [Fact]
        public void EventListenerRules()
        {
            using (var machine = new Machine())
            {
                var ucp = machine.Ucp;
                // Stopping the timer, then sleeping, lets the test set Event and call
                // EventListener itself without a timer tick running the listener in between.
                ucp.DisableTimer();
                System.Threading.Thread.Sleep(200);

                ucp.EngraverState = (int)State.ENGRAVING;
                // JobAbort during ENGRAVING moves to ABORT and clears Event to NoEvent. A later
                // JobComplete changes neither ABORT nor PAUSED; only from ENGRAVING does it lead
                // to JOBCOMPLETE.
                ucp.Event = RemoteEvents.JobAbort;
                ucp.EventListener();
                Assert.Equal((int)State.ABORT, ucp.EngraverState);
                Assert.Equal(RemoteEvents.NoEvent, ucp.Event);

                ucp.Event = RemoteEvents.JobComplete;
                ucp.EventListener();
                Assert.Equal((int)State.ABORT, ucp.EngraverState);

                ucp.EngraverState = (int)State.PAUSED;
                ucp.Event = RemoteEvents.JobComplete;
                ucp.EventListener();
                Assert.Equal((int)State.PAUSED, ucp.EngraverState);

                ucp.EngraverState = (int)State.ENGRAVING;
                ucp.Event = RemoteEvents.JobComplete;
                ucp.EventListener();
                Assert.Equal((int)State.JOBCOMPLETE, ucp.EngraverState);

                // EventListener leaves TakeSnapShot set instead of clearing it.
                ucp.Event = RemoteEvents.TakeSnapShot;
                ucp.EventListener();
                Assert.Equal(RemoteEvents.TakeSnapShot, ucp.Event);

                ucp.RequestRegInfo();
                // With three fiducials loaded by RequestRegInfo, FidLocated at FidOrder 2 wraps
                // the order back to 0.
                ucp.FidOrder = 2;
                ucp.EngraverState = (int)State.IDLE;
                ucp.Event = RemoteEvents.FidLocated;
                ucp.EventListener();
                Assert.Equal(0, ucp.FidOrder);
            }
        }

        [Fact]
        public void MovesAndCalibrationOnlyWhenIdleOrPaused()
        {
            using (var machine = new Machine())
            {
                var ucp = machine.Ucp;
                Assert.True(Machine.Wait(() => ucp.EngraverState == (int)State.IDLE));
                // RequestCarriageLocation is read straight after SendNextLocation and
                // SendGotoTarget, so those moves are expected to be done when they return. The
                // GotoXY result is polled instead.
                Assert.True(ucp.SendNextLocation(1));
                Assert.True(ucp.RequestCarriageLocation());
                Assert.Equal(new Point(13640, 4050), new Point(ucp.CarriageLocationX, ucp.CarriageLocationY));
                Assert.True(ucp.SendGotoTarget(2));
                Assert.True(ucp.RequestCarriageLocation());
                Assert.Equal(new Point(13640, 12050), new Point(ucp.CarriageLocationX, ucp.CarriageLocationY));
                Assert.True(ucp.GotoXY(new Point(700, 800)));
                Assert.True(Machine.Wait(() => ucp.CarriageLocationX == 700 && ucp.CarriageLocationY == 800));
                Assert.True(ucp.SendCameraCalibration(0));
                Assert.True(ucp.SendSaveCameraCalibration());

                // Once an auto-locate run reaches ENGRAVING, moves, calibration and a second
                // auto-locate are all refused.
                Assert.True(ucp.SendAutoLocate(true));
                Assert.True(Machine.Wait(() => ucp.EngraverState == (int)State.ENGRAVING));
                Assert.False(ucp.SendNextLocation(1));
                Assert.False(ucp.SendCameraCalibration(0));
                Assert.False(ucp.SendAutoLocate(true));
            }
        }

        [Fact]
        public void RegistrationDataRoundTripsThroughTheEngraver()
        {
            using (var machine = new Machine())
            {
                var ucp = machine.Ucp;
                // The expected counts, dimensions and camera offset come from the job text the
                // Machine was built with.
                Assert.True(ucp.RequestRegInfo());
                Assert.Equal(3, ucp.FidCount);
                Assert.Equal(3, ucp.JobIndex);
                Assert.Equal(3, ucp.GetJobIndex());
                Assert.Equal(new Point(100, 100), ucp.FidDimension);
                Assert.Equal(new Point(1360, -50), ucp.CameraOffset);
                Assert.Equal(new Point(745, 833), ucp.PixDimension);

                ucp.FidOrder = 1;
                ucp.ReferenceFidLocationX = 16000;
                ucp.Light = 150;
                // After the round trip, ReferenceFidLocationX keeps the value that was set, but
                // Light reads back 0, so SetListofFids is not expected to carry the light level.
                Assert.True(ucp.SetListofFids());
                ucp.RequestRegInfo();
                Assert.Equal(16000, ucp.ReferenceFidLocationX);
                Assert.Equal(0, ucp.Light);

                // SendFidInfo sets the light to 20, and although FIDUCIAL_NOT_ASSIGNED is passed,
                // the engraver reports fiducial type 1 afterwards.
                Assert.True(ucp.SendFidInfo(20, (int)RegistrationFiducialTypes.FIDUCIAL_NOT_ASSIGNED));
                ucp.RequestRegInfo();
                Assert.Equal(1, ucp.FidType);
                Assert.Equal(20, ucp.Light);
            }
        }

        [Fact]
        public void PixelDimensionsOutOfRangeKeepTheCurrentOnes()
        {
            // The job text's pixel dimensions are replaced with 500,900, an out-of-range pair. The
            // expected result, 734,830, differs from both that pair and the usual 745,833.
            using (var machine = new Machine(Machine.Job.Replace("PixDimension=745,833", "PixDimension=500,900")))
            {
                Assert.True(machine.Ucp.RequestMachineInfo());
                Assert.Equal(new Point(734, 830), machine.Ucp.PixDimension);
            }
        }
    }
}
