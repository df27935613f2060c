// Stand-in for the BestHTTP plug-in: a real GET through HttpClient; the callback gets the response,
// or null when the request fails.
using System;
using System.Net.Http;

namespace BestHTTP
{
    public enum HTTPMethods { Get }

    public class HTTPRequest
    {
        private static readonly HttpClient client = new HttpClient();
        private readonly Uri uri;
        private readonly Action<HTTPRequest, HTTPResponse> callback;

        public HTTPRequest(Uri uri, HTTPMethods method, Action<HTTPRequest, HTTPResponse> callback)
        {
            this.uri = uri;
            this.callback = callback;
        }

        public async void Send()
        {
            HTTPResponse response = null;
            try
            {
                using (var reply = await client.GetAsync(uri))
                {
                    response = new HTTPResponse { IsSuccess = reply.IsSuccessStatusCode, DataAsText = await reply.Content.ReadAsStringAsync(), Message = reply.ReasonPhrase };
                }
            }
            catch (Exception)
            {
                // The request failed: the callback gets no response.
            }
            callback(this, response);
        }
    }

    public class HTTPResponse
    {
        public bool IsSuccess { get; internal set; }
        public string DataAsText { get; internal set; }
        public string Message { get; internal set; }
    }
}
