// Stand-in for Unity's WWW: loads a plain path, a file:// URL or an http:// URL for real, on
// its own (files at once, http in the background), and reports text, bytes, error and progress.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>
    /// LoadFromCacheOrDownload further down ignores its version and caches nothing, so each call
    /// loads the url again, unlike Unity, which keeps downloads in its cache per version.
    /// </summary>
    public class WWW : IDisposable
    {
        private readonly string m_url;
        private byte[] m_bytes;
        private string m_error;
        private volatile bool m_done;
        private long m_received;
        private long m_length;
        private readonly CancellationTokenSource m_cancel = new CancellationTokenSource();

        public WWW(string url)
        {
            m_url = url;
            if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                Task.Run(() => download());
            }
            else
            {
                string path = url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? Uri.UnescapeDataString(url.Substring(7)) : url;
                try
                {
                    m_bytes = File.ReadAllBytes(path);
                }
                catch (Exception ex)
                {
                    m_error = "Couldn't open file " + path + ": " + ex.Message;
                }
                // A local file is read inside the constructor, so isDone is already true when it
                // returns, while Unity loads files in the background and reports isDone only on a
                // later frame.
                m_done = true;
            }
        }

        private async Task download()
        {
            try
            {
                using (HttpClient client = new HttpClient())
                using (HttpResponseMessage response = await client.GetAsync(m_url, HttpCompletionOption.ResponseHeadersRead, m_cancel.Token))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        m_error = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                    m_length = response.Content.Headers.ContentLength ?? 0;
                    using (Stream stream = await response.Content.ReadAsStreamAsync(m_cancel.Token))
                    using (MemoryStream memory = new MemoryStream())
                    {
                        byte[] buffer = new byte[16384];
                        int read;
                        while ((read = await stream.ReadAsync(buffer, 0, buffer.Length, m_cancel.Token)) > 0)
                        {
                            memory.Write(buffer, 0, read);
                            Interlocked.Add(ref m_received, read);
                        }
                        m_bytes = memory.ToArray();
                    }
                }
            }
            catch (Exception ex)
            {
                m_error = ex.Message;
            }
            m_done = true;
        }

        public static WWW LoadFromCacheOrDownload(string url, int version)
        {
            return new WWW(url);
        }

        public string url
        {
            get { return m_url; }
        }

        public bool isDone
        {
            get { return m_done; }
        }

        public string error
        {
            get { return m_done ? m_error : null; }
        }

        public byte[] bytes
        {
            get { return m_done && m_bytes != null ? m_bytes : new byte[0]; }
        }

        public string text
        {
            get
            {
                byte[] data = bytes;
                int skip = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(data, skip, data.Length - skip);
            }
        }

        public float progress
        {
            get
            {
                if (m_done)
                {
                    return 1f;
                }
                return m_length > 0 ? (float)Interlocked.Read(ref m_received) / m_length : 0f;
            }
        }

        public void Dispose()
        {
            m_cancel.Cancel();
        }
    }
}
