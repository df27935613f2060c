// Stand-in for Unity's UnityWebRequest: a real HTTP GET through HttpClient, which a coroutine waits for.
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError }

        private static readonly HttpClient client = new HttpClient();
        private string url;

        public Result result { get; private set; }
        public string error { get; private set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        /// <summary>
        /// Dispose does nothing in this stub, unlike Unity, whose Dispose releases the request's
        /// native resources.
        /// </summary>
        public void Dispose() { }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest { url = uri };

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var sending = Send();
            return new UnityWebRequestAsyncOperation { done = () => sending.IsCompleted };
        }

        private async Task Send()
        {
            try
            {
                using (var response = await client.GetAsync(url).ConfigureAwait(false))
                {
                    downloadHandler.data = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    error = response.IsSuccessStatusCode ? null : "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
                    result = response.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                result = Result.ConnectionError;
            }
        }
    }

    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
        public string text => Encoding.UTF8.GetString(data);
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }
}
