// Stand-in for UnityEngine.WWW and Ping. Nothing reaches the network: a request to this machine (a loopback
// host, as runs and tests set up) is fetched; any other request answers an error; a ping never finishes.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        private readonly Task<string> request;
        private string failure;

        public WWW(string url)
        {
            this.url = url;
            if (Uri.TryCreate(url, UriKind.Absolute, out Uri uri) && uri.IsLoopback && (uri.Scheme == "http" || uri.Scheme == "https"))
                request = Fetch(uri);
            else
                failure = "Cannot resolve destination host (the stand-in has no network)";
        }

        private static async Task<string> Fetch(Uri uri)
        {
            using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) })
            using (HttpResponseMessage response = await client.GetAsync(uri).ConfigureAwait(false))
            {
                string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode) throw new HttpRequestException((int)response.StatusCode + " " + response.ReasonPhrase);
                return body;
            }
        }

        public string url { get; }

        public bool isDone => request == null || request.IsCompleted;

        public string error
        {
            get
            {
                if (failure != null) return failure;
                if (request == null || !request.IsCompleted) return null;
                return request.IsFaulted ? request.Exception.GetBaseException().Message : null;
            }
        }

        public string text => request != null && request.IsCompletedSuccessfully ? request.Result : "";

        public void Dispose()
        {
            // The request task keeps running, and only error reports the abort. Unity stops the
            // transfer.
            if (request != null && !request.IsCompleted) failure = "Request aborted";
        }
    }

    public sealed class Ping
    {
        public Ping(string address) { ip = address; }

        public string ip { get; }
        public bool isDone => false;
        public int time => -1;
    }
}
