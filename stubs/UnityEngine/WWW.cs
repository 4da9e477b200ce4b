// Stand-in for the Unity engine: WWW and WWWForm over HttpClient.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>GET without post data, POST with it; an HTTP status of 400 or more sets error.</summary>
    public partial class WWW : CustomYieldInstruction
    {
        private static readonly HttpClient s_client = new HttpClient();
        private readonly string m_url;
        private readonly Task m_task;
        private byte[] m_bytes = new byte[0];
        private string m_error;
        private Texture2D m_texture;

        public WWW(string url) : this(url, null, null)
        {
        }

        public WWW(string url, WWWForm form) : this(url, form.data, form.headers)
        {
        }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            m_url = url;
            m_task = Send(url, postData, headers);
        }

        private async Task Send(string url, byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
                if (postData != null)
                    request.Content = new ByteArrayContent(postData);
                if (headers != null)
                {
                    foreach (KeyValuePair<string, string> h in headers)
                    {
                        if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null)
                            request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                }
                using (HttpResponseMessage response = await s_client.SendAsync(request).ConfigureAwait(false))
                {
                    m_bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    if ((int)response.StatusCode >= 400)
                        m_error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                m_error = e.Message;
            }
        }

        public override bool keepWaiting
        {
            get { return !m_task.IsCompleted; }
        }

        public string url { get { return m_url; } }
        public string error { get { return m_task.IsCompleted ? m_error : null; } }

        public string text
        {
            get { return m_task.IsCompleted ? new UTF8Encoding(false).GetString(m_bytes).TrimStart('\uFEFF') : ""; }
        }

        /// <summary>Only the size of a PNG is read (nothing is drawn); other data gives the engine's 8x8 placeholder.</summary>
        public Texture2D texture
        {
            get
            {
                if (!m_task.IsCompleted)
                    return null;
                if (m_texture == null)
                {
                    int w = 8, h = 8;
                    ReadSize(ref w, ref h);
                    m_texture = new Texture2D(w, h);
                }
                return m_texture;
            }
        }

        public void LoadImageIntoTexture(Texture2D texture)
        {
            int w = 8, h = 8;
            ReadSize(ref w, ref h);
            // In this stub only the size changes, and the pixels come back cleared to zero, while
            // Unity decodes the downloaded image into them.
            texture.Resize(w, h);
        }

        private void ReadSize(ref int width, ref int height)
        {
            byte[] b = m_bytes;
            if (b.Length >= 24 && b[0] == 0x89 && b[1] == (byte)'P' && b[2] == (byte)'N' && b[3] == (byte)'G')
            {
                width = (b[16] << 24) | (b[17] << 16) | (b[18] << 8) | b[19];
                height = (b[20] << 24) | (b[21] << 16) | (b[22] << 8) | b[23];
            }
        }
    }

    /// <summary>Fields are sent url-encoded, as the engine does for forms without files.</summary>
    public sealed partial class WWWForm
    {
        private readonly List<KeyValuePair<string, string>> m_fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            m_fields.Add(new KeyValuePair<string, string>(fieldName, value));
        }

        public void AddField(string fieldName, int i)
        {
            AddField(fieldName, i.ToString());
        }

        public byte[] data
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                foreach (KeyValuePair<string, string> f in m_fields)
                {
                    if (sb.Length > 0)
                        sb.Append('&');
                    sb.Append(Uri.EscapeDataString(f.Key)).Append('=').Append(Uri.EscapeDataString(f.Value ?? ""));
                }
                return Encoding.UTF8.GetBytes(sb.ToString());
            }
        }

        public Dictionary<string, string> headers
        {
            get
            {
                Dictionary<string, string> h = new Dictionary<string, string>();
                h["Content-Type"] = "application/x-www-form-urlencoded";
                return h;
            }
        }
    }
}
