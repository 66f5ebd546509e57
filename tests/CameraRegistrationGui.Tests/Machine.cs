/*
 * Builds each test's world: a fresh temporary data folder with ULSILS, ULSDAT and a job.ini,
 * environment settings that point the program at it, and, unless told not to, a polling UCPCom.
 * Dispose stops the poll and deletes the folder. The static helpers pump WinForms messages while
 * waiting, answer CameraMessageBox dialogs on a timer, write grey bitmaps and read private
 * instance fields. Parallel runs are turned off because the environment settings are shared by the
 * whole process.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CameraRegistrationGui.Tests
{
    /// <summary>
    /// A data folder (setting CRG_APPDATA) and the engraver stand-in serving a job file (setting
    /// CRG_JOB_FILE), with a UCPCom polling it as the program's does.
    /// </summary>
    public class Machine : IDisposable
    {
        /// <summary>
        /// FormTests derive their expected carriage and mark positions from these marks,
        /// CameraOffset and PixDimension.
        /// </summary>
        public const string Job = "JobIndex=3\nLight=50\nFidType=1\nFidSize=100,100\nMarks=3\nMark1=5000,4000\n" +
            "Mark2=15000,4000\nMark3=15000,12000\nCameraOffset=1360,-50\nPixDimension=745,833\n";
        public readonly string Data;
        public readonly UCPCom Ucp;

        public Machine(string job = Job, bool connect = true)
        {
            // A new GUID per Machine keeps each test's files apart.
            Data = Path.Combine(Path.GetTempPath(), "crg-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Data, "ULSILS"));
            Directory.CreateDirectory(Path.Combine(Data, "ULSDAT"));
            // The [JOB] header is prepended, so a custom job passes only key lines.
            File.WriteAllText(Path.Combine(Data, "job.ini"), "[JOB]\n" + job);
            Environment.SetEnvironmentVariable("CRG_APPDATA", Data);
            Environment.SetEnvironmentVariable("CRG_JOB_FILE", Path.Combine(Data, "job.ini"));
            // Clearing the camera picture stops one test's camera from carrying into the next.
            Environment.SetEnvironmentVariable("CRG_CAMERA_IMAGE", null);
            if (connect)
            {
                Ucp = new UCPCom();
                // The pause gives the first status polls time to run; tests still wait for Ready
                // before relying on them.
                Thread.Sleep(300);
            }
        }

        public string Ils(string name)
        {
            return Path.Combine(Data, "ULSILS", name);
        }

        public void Dispose()
        {
            // Polling stops before the folder is deleted; the pause gives a poll already under way
            // time to end.
            if (Ucp != null)
                Ucp.DisableTimer();
            Thread.Sleep(150);
            Directory.Delete(Data, true);
        }

        /// <summary>Waits up to 5 s for the condition, keeping the window's messages going.</summary>
        public static bool Wait(Func<bool> condition)
        {
            // 250 tries of 20 ms give the 5 s limit. The final check means a condition met on the
            // last pass still counts.
            for (int n = 0; n < 250 && !condition(); n++)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return condition();
        }

        /// <summary>Runs the action, answering OK to each CameraMessageBox it shows; returns their texts.</summary>
        public static List<string> AnswerDialogs(Action action)
        {
            var seen = new List<string>();
            // A WinForms timer ticks through the message loop, which keeps running inside
            // ShowDialog's modal loop, so it fires while action is blocked in a dialog.
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                foreach (var box in Application.OpenForms.OfType<CameraMessageBox>().Where(f => f.Visible).ToArray())
                {
                    // Controls[0] is the label, because CameraMessageBox adds it first.
                    seen.Add(box.Controls[0].Text);
                    // Setting DialogResult ends the modal loop, so ShowDialog returns OK.
                    box.DialogResult = DialogResult.OK;
                }
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                timer.Dispose();
            }
            return seen;
        }

        public static void SaveImage(string path, int width, int height, Func<int, int, int> grey)
        {
            using (var bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb))
            {
                for (int y = 0; y < height; y++)
                    for (int x = 0; x < width; x++)
                    {
                        // Values are clamped to 0 to 255, so a lifted texture cannot overflow.
                        int g = Math.Max(0, Math.Min(255, grey(x, y)));
                        bitmap.SetPixel(x, y, Color.FromArgb(g, g, g));
                    }
                bitmap.Save(path, ImageFormat.Bmp);
            }
        }

        public static T Field<T>(object owner, string name)
        {
            // Only instance fields are found. A wrong name makes GetField return null, which ends
            // in a NullReferenceException.
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }
    }
}
