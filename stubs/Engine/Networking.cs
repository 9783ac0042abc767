// Stand-in for Unity's web requests (UnityEngine.Networking.UnityWebRequest): real HTTP through
// HttpClient. SendWebRequest starts the request; the coroutine that yields its operation resumes
// once the answer is in. Only the members the scripts call.
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EngineHost;

namespace UnityEngine.Networking
{
    public class UploadHandler
    {
        internal byte[] data;
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    public class DownloadHandler
    {
        internal byte[] data = new byte[0];
        public string text => Encoding.UTF8.GetString(data);
    }

    public class DownloadHandlerBuffer : DownloadHandler { }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal Task task;
        public override bool isDone => task.IsCompleted;
    }

    public class UnityWebRequest : IDisposable
    {
        /// <summary>
        /// Requests give up after 30 seconds here and then count as a network error, unlike Unity,
        /// whose requests have no timeout unless one is set.
        /// </summary>
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        private readonly System.Collections.Generic.Dictionary<string, string> headers = new System.Collections.Generic.Dictionary<string, string>();

        public string url;
        public string method;
        public UploadHandler uploadHandler;
        public DownloadHandler downloadHandler;
        /// <summary>
        /// Never read here, so the body always goes out whole, unlike Unity, where this flag turns
        /// on chunked transfer encoding.
        /// </summary>
        public bool chunkedTransfer;
        public long responseCode { get; private set; }
        public bool isNetworkError { get; private set; }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };

        /// <summary>As in Unity, a DELETE request gets no download handler.</summary>
        public static UnityWebRequest Delete(string uri) => new UnityWebRequest(uri, "DELETE");

        /// <summary>Nothing to release here: the HttpClient is shared and each answer is disposed once read.</summary>
        public void Dispose() { }

        public void SetRequestHeader(string name, string value) => headers[name] = value;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            Interlocked.Increment(ref Engine.PendingRequests);
            return new UnityWebRequestAsyncOperation { task = Send() };
        }

        private async Task Send()
        {
            try
            {
                var request = new HttpRequestMessage(new HttpMethod(method), url);
                if (uploadHandler != null)
                {
                    request.Content = new ByteArrayContent(uploadHandler.data);
                }
                foreach (var header in headers)
                {
                    if (header.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                    {
                        if (request.Content != null) request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                    else
                    {
                        request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                }
                using var response = await client.SendAsync(request);
                responseCode = (long)response.StatusCode;
                byte[] body = await response.Content.ReadAsByteArrayAsync();
                if (downloadHandler != null) downloadHandler.data = body;
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException || e is UriFormatException || e is InvalidOperationException)
            {
                isNetworkError = true;
            }
            finally
            {
                Interlocked.Decrement(ref Engine.PendingRequests);
            }
        }
    }
}
