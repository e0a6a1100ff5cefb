// Stand-in for Unity's WWW: fetches a file:// or http(s) URL in the background; a failure leaves no bytes.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        static readonly HttpClient s_http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        readonly Task<byte[]> m_task;

        public WWW(string url)
        {
            m_task = Task.Run(() => Fetch(url));
        }

        static byte[] Fetch(string url)
        {
            try
            {
                if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                {
                    string path = url.Substring("file://".Length);
                    while (path.StartsWith("//")) path = path.Substring(1);
                    return File.ReadAllBytes(path);
                }
                return s_http.GetByteArrayAsync(url).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                Debug.LogWarning("WWW " + url + ": " + ex.Message);
                return new byte[0];
            }
        }

        public bool isDone { get { return m_task.IsCompleted; } }

        public byte[] bytes { get { return m_task.Result; } }

        // A blank texture of the image's size (read from a PNG header when there is one).
        public Texture2D texture
        {
            get
            {
                var tex = new Texture2D(8, 8);
                tex.LoadImage(bytes);
                return tex;
            }
        }

        public void Dispose() { }
    }
}
