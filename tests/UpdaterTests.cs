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
        /// Serves <paramref name="body"/> once on 127.0.0.1 and points the version information setting at it.
        /// </summary>
        private static void ServeVersionInformation(string body)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            SelviTec.Properties.Settings.Default["VersionInformationUrl"] = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/Version_information.txt";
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
        [InlineData("1.2.0", "1.2.0;http://127.0.0.1/new.exe;0123", "Application up to date.")]
        [InlineData("1.2.10", "1.2.9;http://127.0.0.1/new.exe;0123", "Unpublished version.")]
        [InlineData("1.2.0", "1.1.0;http://127.0.0.1/new.exe", "Version information error.")]
        public void PublishedVersionIsComparedWithTheRunningOne(string current, string published, string expected)
        {
            ServeVersionInformation(published + "\n");
            string reason;

            Assert.False(Downloader.DownloadNewVersion(current, Path.GetTempFileName(), out reason));
            Assert.Equal(expected, reason);
        }

        [Fact]
        public void UnreachableVersionInformationIsAnError()
        {
            TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            int port = ((IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();
            SelviTec.Properties.Settings.Default["VersionInformationUrl"] = "http://127.0.0.1:" + port + "/Version_information.txt";
            string reason;

            Assert.False(Downloader.DownloadNewVersion("1.0.0", Path.GetTempFileName(), out reason));
            Assert.Equal("Version information error.", reason);
        }
    }
}
