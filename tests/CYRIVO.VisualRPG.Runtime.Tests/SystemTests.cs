/*
 * Tests the runtime's process launcher, command-line splitter and picture loader, and checks that
 * GlobalFlags values belong to a single thread. The process tests start real programs through
 * /bin/sh and touch, so they need a Unix-like host.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using CYRIVO.VisualRPG.Runtime;
using Xunit;

namespace CYRIVO.VisualRPG.Runtime.Tests
{
    // Operating-system commands and pictures; global flags per thread.
    public class SystemTests
    {
        [Fact]
        public void RunsACommandAndWaitsForItsExitCode()
        {
            // Both outputs start at -1, so 0 and 3 show the call wrote them: returnCode reports
            // the launch and exitCode the script's own status.
            int returnCode = -1, exitCode = -1;
            HelperFunctions.OsExecWithExitCode("\"/bin/sh\" -c \"exit 3\"", 0, "", null, true, ref returnCode, ref exitCode);
            Assert.Equal(0, returnCode);
            Assert.Equal(3, exitCode);

            // A fresh GUID name means the file can only exist if the spawned touch created it.
            string marker = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            HelperFunctions.OsExec("touch " + marker, 0, "", Path.GetTempPath(), true, ref returnCode);
            Assert.True(File.Exists(marker));
            File.Delete(marker);
        }

        [Fact]
        public void CommandLineParsingAndAMissingProgram()
        {
            string arguments = null;
            // Leading spaces are skipped, and single quotes keep the path together with its space.
            Assert.Equal("C:\\My Dir\\app.exe", HelperFunctions.GetFileNameAndParameters("  'C:\\My Dir\\app.exe' /x", ref arguments));
            Assert.Equal("/x", arguments);
            // An opening double quote with no closing one throws.
            Assert.Throws<Exception>(() => HelperFunctions.GetFileNameAndParameters("\"app.exe /x", ref arguments));

            int returnCode = 0;
            // returnCode must be set to a nonzero value even though the call throws.
            Assert.Throws<System.ComponentModel.Win32Exception>(() => HelperFunctions.OsExec("/no/such/program", 0, "", null, true, ref returnCode));
            Assert.NotEqual(0, returnCode);
        }

        [Fact]
        public void LoadsAPictureFromAFile()
        {
            string path = Path.GetTempFileName();
            try
            {
                using (var bitmap = new Bitmap(3, 2))
                {
                    // One pixel in the far corner checks both dimensions and that its colour
                    // survives the PNG round trip.
                    bitmap.SetPixel(2, 1, Color.FromArgb(255, 10, 20, 30));
                    bitmap.Save(path, ImageFormat.Png);
                }
                using (var picture = (Bitmap)HelperFunctions.LoadPictureFromFile(path))
                {
                    Assert.Equal(new Size(3, 2), picture.Size);
                    Assert.Equal(Color.FromArgb(255, 10, 20, 30).ToArgb(), picture.GetPixel(2, 1).ToArgb());
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void GlobalFlagsArePerThread()
        {
            GlobalFlags.SetFlag("%eof", false);
            GlobalFlags.GlobalFlag["%FOUND"] = false;
            bool otherEof = false, neverSet = true;
            // "%equal" was never set on this thread and reads false, and "%EOF" and "%eof" name
            // the same flag.
            var thread = new Thread(() => { neverSet = GlobalFlags.GlobalFlag["%equal"]; GlobalFlags.SetFlag("%EOF", true); otherEof = GlobalFlags.GlobalFlag["%eof"]; });
            thread.Start();
            thread.Join();
            Assert.True(otherEof);
            Assert.False(neverSet);
            // The other thread's true value does not reach this thread.
            Assert.False(GlobalFlags.GlobalFlag["%EOF"]);
            Assert.False(GlobalFlags.GlobalFlag["%found"]);
        }
    }
}
