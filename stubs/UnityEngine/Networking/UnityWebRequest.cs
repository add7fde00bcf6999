// Part of the engine stand-in: web requests. Get does a real HTTP GET. The environment variable
// UNITY_URL_MAP ("from=to,from=to", URL prefixes) sends a URL that starts with `from` to `to` + the rest.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest
    {
        private static readonly HttpClient _client = new HttpClient();

        private readonly string _url;

        private UnityWebRequest(string url)
        {
            _url = url;
        }

        public DownloadHandler downloadHandler { get; } = new DownloadHandler();
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get; private set; }
        public string error { get; private set; }

        public static UnityWebRequest Get(string url)
        {
            return new UnityWebRequest(url);
        }

        /// <summary>
        /// Each call here starts a new GET; Unity throws InvalidOperationException when a request
        /// that was already sent is sent again.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            return new UnityWebRequestAsyncOperation(Task.Run(Send));
        }

        private async Task Send()
        {
            try
            {
                using (HttpResponseMessage response = await _client.GetAsync(MapUrl(_url)))
                {
                    downloadHandler.text = await response.Content.ReadAsStringAsync();
                    int code = (int)response.StatusCode;
                    if (code >= 400)
                    {
                        isHttpError = true;
                        error = "HTTP/1.1 " + code + " " + response.ReasonPhrase;
                    }
                }
            }
            catch (Exception e)
            {
                isNetworkError = true;
                error = e.Message;
            }
        }

        internal static string MapUrl(string url)
        {
            string map = Environment.GetEnvironmentVariable("UNITY_URL_MAP");
            if (string.IsNullOrEmpty(map))
            {
                return url;
            }
            foreach (string pair in map.Split(','))
            {
                int eq = pair.IndexOf('=');
                // The first matching pair wins; eq is also the prefix's length. Unity has no such
                // map and requests the URL unchanged.
                if (eq > 0 && url.StartsWith(pair.Substring(0, eq), StringComparison.Ordinal))
                {
                    return pair.Substring(eq + 1) + url.Substring(eq);
                }
            }
            return url;
        }
    }

    public class DownloadHandler
    {
        public string text { get; internal set; }
    }

    /// <summary>Done when the request's GET has finished.</summary>
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        private readonly Task _task;

        internal UnityWebRequestAsyncOperation(Task task)
        {
            _task = task;
        }

        internal override bool IsDone
        {
            get { return _task.IsCompleted; }
        }
    }
}
