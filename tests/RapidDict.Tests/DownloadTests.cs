using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using RapidDict.Model;
using Xunit;

namespace RapidDict.Tests
{
    public class DownloadTests
    {
        /// <summary>
        /// Serves one request on 127.0.0.1 with the given status and body.
        /// </summary>
        private static (string url, Task served) Serve(int status, byte[] body)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            var served = Task.Run(async () =>
            {
                var context = await listener.GetContextAsync();
                context.Response.StatusCode = status;
                context.Response.ContentLength64 = body.Length;
                await context.Response.OutputStream.WriteAsync(body, 0, body.Length);
                context.Response.Close();
                listener.Stop();
            });
            return ("http://127.0.0.1:" + port + "/update.txt", served);
        }

        [Fact]
        public async Task DownloadWritesTheFileAndReportsProgress()
        {
            var body = new byte[100000];
            new System.Random(1).NextBytes(body);
            var (url, served) = Serve(200, body);
            var dest = Path.Combine(Path.GetTempPath(), "download.bin");
            var progress = new List<(long? total, long done, double? percent)>();

            using (var client = new HttpClientDownloadWithProgress(url, dest))
            {
                client.ProgressChanged += (total, done, percent) => progress.Add((total, done, percent));
                await client.StartDownload();
            }
            await served;

            Assert.Equal(body, File.ReadAllBytes(dest));
            Assert.True(progress.Count > 1);
            Assert.Equal((100000L, 100000L, 100.0), progress[progress.Count - 1]);
        }

        [Fact]
        public async Task DownloadAnsweredNotFoundThrows()
        {
            var (url, served) = Serve(404, new byte[] { 1, 2, 3 });

            using (var client = new HttpClientDownloadWithProgress(url, Path.Combine(Path.GetTempPath(), "missing.bin")))
            {
                await Assert.ThrowsAsync<HttpRequestException>(client.StartDownload);
            }
            await served;
        }
    }
}
