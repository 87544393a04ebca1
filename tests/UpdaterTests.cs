using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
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
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            SelviTec.Properties.Settings.Default["VersionInformationUrl"] = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/Version_information.txt";
            if (body == null)
            {
                listener.Stop();
                return;
            }
            new Thread(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                using (NetworkStream stream = client.GetStream())
                {
                    StreamReader reader = new StreamReader(stream);
                    while (reader.ReadLine() != "") { }
                    byte[] content = Encoding.ASCII.GetBytes(body);
                    byte[] head = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Length: " + content.Length + "\r\nConnection: close\r\n\r\n");
                    stream.Write(head, 0, head.Length);
                    stream.Write(content, 0, content.Length);
                }
                listener.Stop();
            }) { IsBackground = true }.Start();
        }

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
    }
}
