/*
 * Downloads a URL's body into a file through one HttpClient shared by every ApiClient instance; a
 * non-success status throws before the file is created or overwritten.
 */
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace CertifiedVersionEngine.APIClient
{
    public interface IApiClient
    {
        Task DownloadAsync(string url, string filePath);
    }

    public class ApiClient : IApiClient
    {
        private static readonly HttpClient HttpClient = new();

        /// <summary>
        /// A failed request or a non-success status throws HttpRequestException.
        /// </summary>
        public async Task DownloadAsync(string url, string filePath)
        {
            using var response = await HttpClient.GetAsync(url);
            response.EnsureSuccessStatusCode();
            // File.Create truncates a file already at the path.
            await using var file = File.Create(filePath);
            await response.Content.CopyToAsync(file);
        }
    }
}
