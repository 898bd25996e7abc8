// Stand-in for Unity's UnityWebRequest over HttpClient, and file:// read from disk. A request runs in
// the background; its completion (the `completed` callbacks, a coroutine's wait) comes on the main
// thread during the next frame, as in Unity. A refused connection gives Result.ConnectionError.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
    }

    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
        public string text { get { return data == null ? null : Encoding.UTF8.GetString(data); } }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        static readonly HttpClient client = new HttpClient();
        static readonly ConcurrentQueue<UnityWebRequestAsyncOperation> finished = new ConcurrentQueue<UnityWebRequestAsyncOperation>();
        static int pending;

        readonly string url;
        readonly WWWForm form;

        UnityWebRequest(string url, WWWForm form)
        {
            this.url = url;
            this.form = form;
        }

        public Result result { get; private set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, null); }

        public static UnityWebRequest Post(string uri, WWWForm formData) { return new UnityWebRequest(uri, formData); }

        /// <summary>
        /// Each call here starts a new fetch on the same request; Unity throws when a request that
        /// has already been sent is sent again.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            UnityWebRequestAsyncOperation op = new UnityWebRequestAsyncOperation();
            Interlocked.Increment(ref pending);
            Task.Run(Fetch).ContinueWith(_ => finished.Enqueue(op));
            return op;
        }

        async Task Fetch()
        {
            try
            {
                Uri uri = new Uri(url);
                if (uri.IsFile)
                {
                    downloadHandler.data = File.ReadAllBytes(uri.LocalPath);
                    result = Result.Success;
                    return;
                }
                HttpRequestMessage request = new HttpRequestMessage(form == null ? HttpMethod.Get : HttpMethod.Post, uri);
                if (form != null) request.Content = new FormUrlEncodedContent(form.fields);
                using (HttpResponseMessage response = await client.SendAsync(request))
                {
                    downloadHandler.data = await response.Content.ReadAsByteArrayAsync();
                    result = response.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
                }
            }
            catch (Exception)
            {
                result = Result.ConnectionError;
            }
        }

        public void Dispose() { }

        internal static bool Pending { get { return Volatile.Read(ref pending) > 0; } }

        /// <summary>Main thread, once a frame: completes the requests that have finished.</summary>
        internal static void Dispatch()
        {
            while (finished.TryDequeue(out UnityWebRequestAsyncOperation op))
            {
                Interlocked.Decrement(ref pending);
                op.Complete();
            }
        }

        internal static void WaitForAny()
        {
            DateTime limit = DateTime.UtcNow.AddSeconds(30);
            while (finished.IsEmpty)
            {
                if (DateTime.UtcNow > limit) throw new TimeoutException("A web request took over 30 s");
                Thread.Sleep(1);
            }
        }
    }
}
