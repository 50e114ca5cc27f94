// Stand-in for the Unity engine (UnityEngine.Networking.UnityWebRequest): not Unity's code. Requests go through
// System.Net.Http; the player loop finishes a request before the frame that looks at it.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
        public void Dispose() { }
    }
    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }
    public class DownloadHandler : IDisposable
    {
        public byte[] data { get; internal set; }
        public string text => data == null ? null : Encoding.UTF8.GetString(data);
        public void Dispose() { }
    }
    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal Task task;
        public UnityWebRequest webRequest { get; internal set; }
        public override bool isDone => task.IsCompleted;
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        static readonly HttpClient client = new HttpClient();
        readonly HttpRequestMessage message = new HttpRequestMessage();
        readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        UnityWebRequestAsyncOperation operation;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(url, method)
        {
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET", new DownloadHandlerBuffer(), null);

        public string url { get; set; }
        public string method { get; set; }
        public int timeout { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public bool isDone => operation?.isDone ?? false;

        public void SetRequestHeader(string name, string value) => headers[name] = value;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            message.Method = new HttpMethod(method);
            message.RequestUri = new Uri(url);
            if (uploadHandler?.data != null)
            {
                message.Content = new ByteArrayContent(uploadHandler.data);
                if (uploadHandler.contentType != null) message.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType);
            }
            foreach (var header in headers)
                if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value)) message.Content?.Headers.TryAddWithoutValidation(header.Key, header.Value);
            operation = new UnityWebRequestAsyncOperation { webRequest = this, task = Send() };
            lock (EngineHost.pendingWork) EngineHost.pendingWork.Add(operation);
            return operation;
        }

        async Task Send()
        {
            try
            {
                // A timeout of zero gives 100 seconds in this stub, whereas in Unity a timeout of
                // zero means the request never times out.
                using var cancel = new System.Threading.CancellationTokenSource(timeout > 0 ? TimeSpan.FromSeconds(timeout) : TimeSpan.FromSeconds(100));
                using var response = await client.SendAsync(message, cancel.Token);
                responseCode = (long)response.StatusCode;
                var body = await response.Content.ReadAsByteArrayAsync();
                if (downloadHandler != null) downloadHandler.data = body;
                result = response.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
                if (!response.IsSuccessStatusCode) error = $"HTTP/1.1 {responseCode} {response.ReasonPhrase}";
            }
            catch (Exception e)
            {
                result = Result.ConnectionError;
                error = e is TaskCanceledException ? "Request timeout" : "Cannot connect to destination host";
            }
        }

        /// <summary>
        /// Disposes only the request message; Unity's Dispose also disposes the upload and download
        /// handlers by default.
        /// </summary>
        public void Dispose() => message.Dispose();
    }
}
