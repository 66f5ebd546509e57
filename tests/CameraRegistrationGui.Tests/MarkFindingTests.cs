/*
 * Tests UCPCom's mark search on bitmaps written to the machine's ULSILS folder. One noise texture
 * serves both as the template fiducial3.bmp and as the mark placed in a white snapshot.bmp. The
 * tests cover the offset found by find, match and fast match, the capture state given by how much
 * brighter the snapshot's mark is, the choice among rotated templates, and template generation
 * from the job's mark size. Each test first calls RequestRegInfo to load the job's registration
 * info, such as FidType.
 */
using System;
using System.Drawing;
using System.IO;
using Xunit;

namespace CameraRegistrationGui.Tests
{
    /// <summary>UCPCom's mark finding, matching and template generation through the ImageProcessor replacement.</summary>
    public class MarkFindingTests
    {
        /// <summary>
        /// Seed 1 gives the same texture on every run, and FormTests reuse it through MarkAt.
        /// </summary>
        private static readonly Random Noise = new Random(1);
        private static readonly int[] Texture = new int[30 * 30];

        static MarkFindingTests()
        {
            for (int i = 0; i < Texture.Length; i++)
                Texture[i] = Noise.Next(20, 200);
        }

        // A 30 x 30 textured mark whose centre is at (cx, cy) in a white snapshot, brighter by lift.
        internal static Func<int, int, int> MarkAt(int cx, int cy, int lift)
        {
            // The strict < 15 covers cx - 14 to cx + 14, which reads Texture rows and columns 1 to
            // 29. Everything outside is white (255).
            return (x, y) => Math.Abs(x - cx) < 15 && Math.Abs(y - cy) < 15 ? Texture[(y - cy + 15) * 30 + x - cx + 15] + lift : 255;
        }

        [Fact]
        public void FindMatchAndFastMatchGiveTheMarksOffsetFromTheCentre()
        {
            using (var machine = new Machine())
            {
                var ucp = machine.Ucp;
                ucp.RequestRegInfo();
                Machine.SaveImage(machine.Ils("fiducial3.bmp"), 30, 30, MarkAt(15, 15, 0));
                // The snapshot's centre is (100, 80), so the mark at (60, 50) gives FidOffset (40,
                // 30), the centre less the mark.
                Machine.SaveImage(machine.Ils("snapshot.bmp"), 200, 160, MarkAt(60, 50, 0));

                Assert.True(ucp.FindFiducialOffsetRequest());
                Assert.Equal(new Point(40, 30), ucp.FidOffset);
                Assert.Equal((int)CaptureState.FOUND, ucp.FidCaptureState);
                ucp.FidOffset = Point.Empty;
                Assert.True(ucp.MatchFiducialOffsetRequest(ucp.FidType));
                Assert.Equal(new Point(40, 30), ucp.FidOffset);
                // Fast match on the exact texture reports HIGH_FOUND, while find reported FOUND.
                Assert.True(ucp.FastMatchFiducialOffsetRequest(ucp.FidType));
                Assert.Equal(new Point(40, 30), ucp.FidOffset);
                Assert.Equal((int)CaptureState.HIGH_FOUND, ucp.FidCaptureState);

                // Without a snapshot nothing is found, whatever the last request left.
                File.Delete(machine.Ils("snapshot.bmp"));
                ucp.FastMatchFiducialOffsetRequest(ucp.FidType);
                Assert.Equal((int)CaptureState.NOT_FOUND, ucp.FidCaptureState);
                ucp.MatchFiducialOffsetRequest(ucp.FidType);
                Assert.Equal((int)CaptureState.NOT_FOUND, ucp.FidCaptureState);
                // Only find returns false here; the state is NOT_FOUND for all three.
                Assert.False(ucp.FindFiducialOffsetRequest());
                Assert.Equal((int)CaptureState.NOT_FOUND, ucp.FidCaptureState);

                // An all-white snapshot holds no texture, so fast match finds nothing.
                Machine.SaveImage(machine.Ils("snapshot.bmp"), 200, 160, (x, y) => 255);
                ucp.FastMatchFiducialOffsetRequest(ucp.FidType);
                Assert.Equal((int)CaptureState.NOT_FOUND, ucp.FidCaptureState);
            }
        }

        /// <summary>
        /// The snapshot's mark is brighter than the template by the given lift. Lifts of 10, 15, 25
        /// to 35 and 45 land in successively lower states.
        /// </summary>
        [Theory]
        [InlineData(10, CaptureState.HIGH_FOUND)]
        [InlineData(15, CaptureState.FOUND)]
        [InlineData(25, CaptureState.LOW_FOUND)]
        [InlineData(35, CaptureState.LOW_FOUND)]
        [InlineData(45, CaptureState.NOT_FOUND)]
        public void FastMatchScoreGivesTheCaptureState(int difference, CaptureState state)
        {
            using (var machine = new Machine())
            {
                var ucp = machine.Ucp;
                ucp.RequestRegInfo();
                Machine.SaveImage(machine.Ils("fiducial3.bmp"), 30, 30, MarkAt(15, 15, 0));
                // The snapshot's centre is (60, 50) and the mark sits at (50, 40), so only
                // brightness varies between cases.
                Machine.SaveImage(machine.Ils("snapshot.bmp"), 120, 100, MarkAt(50, 40, difference));
                ucp.FastMatchFiducialOffsetRequest(ucp.FidType);
                Assert.Equal((int)state, ucp.FidCaptureState);
            }
        }

        [Fact]
        public void RotatedTemplatesAreTriedDeletedAndTheBestKept()
        {
            using (var machine = new Machine())
            {
                var ucp = machine.Ucp;
                ucp.RequestRegInfo();
                Machine.SaveImage(machine.Ils("snapshot.bmp"), 120, 100, MarkAt(55, 45, 0));
                Machine.SaveImage(machine.Ils("fiducial3-0.bmp"), 30, 30, MarkAt(15, 15, 15));
                Machine.SaveImage(machine.Ils("fiducial3-1.bmp"), 30, 30, MarkAt(15, 15, 0));
                Machine.SaveImage(machine.Ils("fiducial3-2.bmp"), 30, 30, (x, y) => 0);
                // fiducial3.bmp is not written here, so the search can use only the numbered
                // files: template 0 is 15 brighter, template 1 is exact and template 2 is black.
                RegistrationTemplateDefs.MultipleRotTemplates = true;

                Assert.True(ucp.FindFiducialOffsetRequest());
                Assert.False(RegistrationTemplateDefs.MultipleRotTemplates);
                // The exact template, index 1, wins; its numbered file is gone afterwards and
                // AngleOfRotation reads 0.25.
                Assert.False(File.Exists(machine.Ils("fiducial3-1.bmp")));
                Assert.Equal((int)CaptureState.HIGH_FOUND, ucp.FidCaptureState);
                Assert.Equal(0.25, Machine.Field<double>(ucp, "AngleOfRotation"));

                // A mark 25 pixels off the centre is rejected by every rotated template.
                Machine.SaveImage(machine.Ils("snapshot.bmp"), 120, 100, MarkAt(35, 45, 0));
                Machine.SaveImage(machine.Ils("fiducial3-0.bmp"), 30, 30, MarkAt(15, 15, 0));
                // The flag must be set again because the previous search cleared it.
                RegistrationTemplateDefs.MultipleRotTemplates = true;
                ucp.FindFiducialOffsetRequest();
                Assert.Equal((int)CaptureState.NOT_FOUND, ucp.FidCaptureState);
            }
        }

        [Fact]
        public void GeneratedTemplateHasTheMarkSizeAndMatchesItself()
        {
            using (var machine = new Machine())
            {
                var ucp = machine.Ucp;
                ucp.RequestRegInfo();
                Assert.True(ucp.GenterateFiducialTemplate());
                using (var template = Image.FromFile(machine.Ils("fiducial3.bmp")))
                    Assert.Equal(new Size(134, 120), template.Size);
                File.Copy(machine.Ils("fiducial3.bmp"), machine.Ils("snapshot.bmp"));
                ucp.FastMatchFiducialOffsetRequest(ucp.FidType);
                // A template matched against an identical snapshot lines up centre to centre, so
                // the offset is zero.
                Assert.Equal(Point.Empty, ucp.FidOffset);
                Assert.Equal((int)CaptureState.HIGH_FOUND, ucp.FidCaptureState);

                File.WriteAllText(machine.Ils("camerafiducial.bmp"), "old");
                // Generation for IMAGE_PATTERN returns false and removes the existing
                // camerafiducial.bmp.
                Assert.False(ucp.GenterateFiducialTemplate((int)RegistrationFiducialTypes.IMAGE_PATTERN));
                Assert.False(File.Exists(machine.Ils("camerafiducial.bmp")));
            }
        }
    }
}
