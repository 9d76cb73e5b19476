// Stand-in for UnityEngine.Networking's UnityWebRequest and handlers: real HTTP through System.Net.Http on a background task, observed on the stand-in player loop.
// The environment variable UNITY_WEB_HOST (e.g. "127.0.0.1:8080") replaces the host[:port] of every request URL (sent as plain http);
// without it the machine is offline: a request fails at once (ConnectionError, "Cannot resolve destination host"), sending nothing.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        public byte[] data { get; internal set; }
        public string text => data == null ? "" : Encoding.UTF8.GetString(data);
        public void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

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

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        /// <summary>
        /// HttpClient's default 100-second timeout applies to every request here. A timeout ends in
        /// the catch in Send as a ConnectionError. Unity's UnityWebRequest has no timeout unless
        /// its timeout property is set.
        /// </summary>
        static readonly HttpClient client = new HttpClient();
        readonly Dictionary<string, string> headers = new Dictionary<string, string>();

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public string url { get; set; }
        public string method { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public bool isDone => result != Result.InProgress;

        public void SetRequestHeader(string name, string value) => headers[name] = value;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // This stub sends again if SendWebRequest is called a second time on the same request,
            // whereas Unity throws InvalidOperationException for a request that was already sent.
            var operation = new UnityWebRequestAsyncOperation { webRequest = this };
            string host = Environment.GetEnvironmentVariable("UNITY_WEB_HOST");
            if (string.IsNullOrEmpty(host))
            {
                Finish(operation, Result.ConnectionError, "Cannot resolve destination host", 0, null);
                return operation;
            }
            Task<(long code, byte[] body, string failure)> task = Send(Redirect(url, host));
            LoopTicker.Ensure(operation, () =>
            {
                if (!task.IsCompleted) return true;
                var (code, body, failure) = task.Result;
                if (failure != null) Finish(operation, Result.ConnectionError, failure, 0, null);
                else if (code >= 400) Finish(operation, Result.ProtocolError, "HTTP/1.1 " + code + " " + ReasonPhrase(code), code, body);
                else Finish(operation, Result.Success, null, code, body);
                return false;
            });
            return operation;
        }

        static string Redirect(string url, string host)
        {
            // Plain http: a server on this machine has no certificate for the original host name.
            var builder = new UriBuilder(url) { Scheme = Uri.UriSchemeHttp };
            string[] parts = host.Split(':');
            builder.Host = parts[0];
            builder.Port = parts.Length > 1 && int.TryParse(parts[1], out int port) ? port : -1;
            return builder.Uri.ToString();
        }

        static string ReasonPhrase(long code) => new HttpResponseMessage((System.Net.HttpStatusCode)code).ReasonPhrase;

        async Task<(long, byte[], string)> Send(string target)
        {
            var request = new HttpRequestMessage(new HttpMethod(method), target);
            if (uploadHandler?.data != null)
            {
                request.Content = new ByteArrayContent(uploadHandler.data);
                string type = headers.TryGetValue("Content-Type", out string t) ? t : uploadHandler.contentType ?? "application/octet-stream";
                request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(type);
            }
            foreach (var header in headers)
                if (!header.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
            try
            {
                using var response = await client.SendAsync(request).ConfigureAwait(false);
                return ((long)response.StatusCode, await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false), null);
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
            {
                return (0, null, "Cannot connect to destination host");
            }
        }

        void Finish(UnityWebRequestAsyncOperation operation, Result outcome, string message, long code, byte[] body)
        {
            result = outcome;
            error = message;
            responseCode = code;
            if (downloadHandler != null) downloadHandler.data = body ?? Array.Empty<byte>();
            operation.Complete();
        }

        public void Dispose()
        {
            uploadHandler?.Dispose();
            downloadHandler?.Dispose();
        }
    }
}
