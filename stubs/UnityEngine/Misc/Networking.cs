// Stand-in for the Unity engine: UnityEngine.Networking (requests complete as failed with a connection error; nothing leaves the machine).
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.Networking
{
    public partial class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public partial class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress = 0,
            Success = 1,
            ConnectionError = 2,
            ProtocolError = 3,
            DataProcessingError = 4,
        }

        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbHEAD = "HEAD";
        public const string kHttpVerbPOST = "POST";
        public const string kHttpVerbPUT = "PUT";
        public const string kHttpVerbCREATE = "CREATE";
        public const string kHttpVerbDELETE = "DELETE";

        private readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private UnityWebRequestAsyncOperation operation;

        public UnityWebRequest()
        {
        }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url;
            this.method = method;
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public string url { get; set; }
        public string method { get; set; } = kHttpVerbGET;
        public int redirectLimit { get; set; } = 32;
        public bool useHttpContinue { get; set; } = true;
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeUploadHandlerOnDispose { get; set; } = true;
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public bool isDone { get; private set; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (operation != null)
            {
                throw new InvalidOperationException("UnityWebRequest has already been sent; cannot begin a request more than once.");
            }
            operation = new UnityWebRequestAsyncOperation { webRequest = this };
            // Nothing is sent in this stub: the request ends before this returns, as a
            // ConnectionError with error "offline" and code 0, whereas Unity sends it and
            // completes it on a later frame.
            result = Result.ConnectionError;
            error = "offline";
            responseCode = 0;
            isDone = true;
            operation.Complete();
            return operation;
        }

        public void Dispose()
        {
            if (disposeDownloadHandlerOnDispose)
            {
                downloadHandler?.Dispose();
            }
            if (disposeUploadHandlerOnDispose)
            {
                uploadHandler?.Dispose();
            }
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
    }

    public partial class DownloadHandler : IDisposable
    {
        public virtual string text => GetText();

        /// <summary>
        /// Nothing overrides this here, so DownloadHandlerBuffer data and text are always null,
        /// unlike Unity, which returns the received bytes.
        /// </summary>
        protected virtual byte[] GetData() => null;

        protected virtual string GetText()
        {
            byte[] bytes = GetData();
            return bytes == null ? null : Encoding.UTF8.GetString(bytes);
        }

        public virtual void Dispose()
        {
        }
    }

    public sealed partial class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public sealed partial class DownloadHandlerTexture : DownloadHandler
    {
        public DownloadHandlerTexture()
        {
        }

        public DownloadHandlerTexture(bool readable)
        {
        }

        /// <summary>
        /// Always null in this stub, unlike Unity, which returns the downloaded texture.
        /// </summary>
        public Texture2D texture => null;
    }

    public partial class UploadHandler : IDisposable
    {
        public virtual void Dispose()
        {
        }
    }

    public static partial class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => GetTexture(uri, false);

        public static UnityWebRequest GetTexture(string uri, bool nonReadable)
        {
            return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(!nonReadable), null);
        }
    }
}
