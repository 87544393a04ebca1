/*
 * Exercises Downloader and Updater against a one-shot HTTP server on the loopback address, whose
 * URL is written into the version information setting before each call. The served line holds
 * version, download address and checksum separated by semicolons. Update questions are answered on
 * Application.Idle by finding the open CustomMessageBox and setting its result.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using SelviTec;
using Xunit;

namespace Ducker.Tests
{
    public class UpdaterTests
    {
        /// <summary>
        /// Points the version information setting at a port on 127.0.0.1 and serves <paramref name="body"/> there once; null leaves the port closed.
        /// </summary>
        private static void ServeVersionInformation(string body)
        {
            // Port 0 lets the system choose a free port, which is read back from LocalEndpoint to
            // build the URL.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            SelviTec.Properties.Settings.Default["VersionInformationUrl"] = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/Version_information.txt";
            if (body == null)
            {
                // Stopping at once leaves the URL pointing at a closed port, so the request cannot
                // connect.
                listener.Stop();
                return;
            }
            new Thread(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                using (NetworkStream stream = client.GetStream())
                {
                    StreamReader reader = new StreamReader(stream);
                    // Reads the request headers up to the blank line before replying; HTTP/1.0
                    // with Content-Length and Connection: close marks where the body ends.
                    while (reader.ReadLine() != "") { }
                    byte[] content = Encoding.ASCII.GetBytes(body);
                    byte[] head = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Length: " + content.Length + "\r\nConnection: close\r\n\r\n");
                    stream.Write(head, 0, head.Length);
                    stream.Write(content, 0, content.Length);
                }
                // Only one request is served, so each call that fetches version information needs
                // its own ServeVersionInformation.
                listener.Stop();
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Answers the update question with Yes once it is asked, after running <paramref name="first"/>.
        /// </summary>
        private static void AnswerYes(Action first)
        {
            // Declared as null first so the lambda can unsubscribe itself once the box is found
            // and answered only once.
            EventHandler idle = null;
            idle = (s, e) =>
            {
                CustomMessageBox box = Application.OpenForms.OfType<CustomMessageBox>().FirstOrDefault();
                if (box == null)
                    return;
                Application.Idle -= idle;
                // Runs before the answer, so passing Updater.Cancel cancels the update that Yes
                // would otherwise start.
                first();
                box.DialogResult = DialogResult.Yes;
            };
            Application.Idle += idle;
        }

        /// <summary>
        /// Versions compare by numeric parts: running 1.2.10 against published 1.2.9 counts as
        /// unpublished, though as text 1.2.10 sorts first; a line without a checksum field and a
        /// closed port both give the same error.
        /// </summary>
        [Theory]
        [InlineData("1.2.0", "1.2.0;http://127.0.0.1/new.exe;0123\n", "Application up to date.")]
        [InlineData("1.2.10", "1.2.9;http://127.0.0.1/new.exe;0123\n", "Unpublished version.")]
        [InlineData("1.2.0", "1.1.0;http://127.0.0.1/new.exe\n", "Version information error.")]
        [InlineData("1.2.0", null, "Version information error.")]
        public void PublishedVersionIsComparedWithTheRunningOne(string current, string published, string expected)
        {
            ServeVersionInformation(published);
            string reason;

            Assert.False(Downloader.DownloadNewVersion(current, Path.GetTempFileName(), out reason));
            Assert.Equal(expected, reason);
        }

        [Fact]
        public void UpdateAfterACancelledOneGoesAhead()
        {
            string reason;
            // A newer version is offered and cancelled after Yes; the second call must go on to
            // fetch and compare instead of staying cancelled.
            ServeVersionInformation("1.3.0;http://127.0.0.1/new.exe;0123\n");
            AnswerYes(Updater.Cancel);
            Assert.False(Updater.UpdateNow(Path.GetTempFileName(), "1.2.0", out reason));
            Assert.Equal("Cancelled", reason);

            ServeVersionInformation("1.2.0;http://127.0.0.1/new.exe;0123\n");
            Assert.False(Updater.UpdateNow(Path.GetTempFileName(), "1.2.0", out reason));
            Assert.Equal("Application up to date.", reason);
        }

        // when the new file cannot be put in the program's place (here a folder of that name is in the way,
        // where Windows would have a locked file), the program, under another name, keeps its own
        [Fact]
        public void UpdateThatCannotPutTheNewFileInPlaceLeavesTheProgramAsItWas()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ducker-update-" + Guid.NewGuid().ToString("N"));
            // A folder takes the name the new program is to be placed under, so the final
            // placement fails.
            Directory.CreateDirectory(Path.Combine(dir, "Selvetix's Ducker.exe"));
            string exe = Path.Combine(dir, "Ducker.exe"), served = Path.Combine(dir, "served.exe");
            File.WriteAllText(exe, "1.2.0");
            File.WriteAllText(served, "1.3.0");
            ServeVersionInformation("1.3.0;file://" + served + ";" + CheckSum.GetMD5HashFromFile(served) + "\n");
            AnswerYes(() => { });
            string reason;

            Assert.False(Updater.UpdateNow(exe, "1.2.0", out reason));
            // Ducker.exe keeps its old content, and no .old backup is left beside the blocked
            // name.
            Assert.Equal("1.2.0", File.ReadAllText(exe));
            Assert.False(File.Exists(Path.Combine(dir, "Selvetix's Ducker.exe.old")));
            Directory.Delete(dir, true);
        }
    }
}
