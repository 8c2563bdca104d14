using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace RapidDict.Model
{
    /// <summary>
    /// URLをファイルにダウンロードし、書き込むたびに進捗を通知する
    /// </summary>
    public class HttpClientDownloadWithProgress : IDisposable
    {
        private readonly string downloadUrl;
        private readonly string destinationFilePath;
        private readonly HttpClient httpClient = new HttpClient();

        public delegate void ProgressChangedHandler(long? totalFileSize, long totalBytesDownloaded, double? progressPercentage);

        public event ProgressChangedHandler ProgressChanged;

        public HttpClientDownloadWithProgress(string downloadUrl, string destinationFilePath)
        {
            this.downloadUrl = downloadUrl;
            this.destinationFilePath = destinationFilePath;
        }

        /// <summary>
        /// ダウンロードする。HTTPエラーの時は例外を投げる。
        /// </summary>
        public async Task StartDownload()
        {
            using (HttpResponseMessage response = await httpClient.GetAsync(downloadUrl, HttpCompletionOption.ResponseHeadersRead))
            {
                response.EnsureSuccessStatusCode();
                long? totalFileSize = response.Content.Headers.ContentLength;
                using (Stream contentStream = await response.Content.ReadAsStreamAsync())
                using (FileStream fileStream = new FileStream(destinationFilePath, FileMode.Create, FileAccess.Write))
                {
                    byte[] buffer = new byte[8192];
                    long totalBytesDownloaded = 0;
                    int readBytes;
                    while ((readBytes = await contentStream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                    {
                        await fileStream.WriteAsync(buffer, 0, readBytes);
                        totalBytesDownloaded += readBytes;
                        double? progressPercentage = totalFileSize > 0 ? Math.Round((double)totalBytesDownloaded / totalFileSize.Value * 100, 2) : null;
                        ProgressChanged?.Invoke(totalFileSize, totalBytesDownloaded, progressPercentage);
                    }
                }
            }
        }

        public void Dispose()
        {
            httpClient.Dispose();
        }
    }
}
