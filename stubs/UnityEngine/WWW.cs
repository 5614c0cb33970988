// Stand-in for Unity's WWW: the request completes at once. file:// reads the file; http(s) under a
// host mount is served from a local folder (the feed server's replacement); other http(s) goes to
// the network; offline, http(s) fails. Each request is printed with its outcome.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using StandIn;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly Dictionary<string, string> mounts = new Dictionary<string, string>();
        static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };

        /// <summary>Not Unity's: serves URLs that start with prefix from a local folder.</summary>
        public static void Mount(string prefix, string folder) { mounts[prefix] = folder; }

        public string url { get; private set; }
        public byte[] bytes { get; private set; }
        public string error { get; private set; }
        public override bool keepWaiting { get { return false; } }
        public bool isDone { get { return true; } }

        public WWW(string url)
        {
            this.url = url;
            try
            {
                bytes = Fetch(url);
                Engine.Log("www: " + url + " -> " + bytes.Length + " bytes");
            }
            catch (Exception ex)
            {
                error = ex.Message;
                bytes = new byte[0];
                Engine.Log("www: " + url + " -> error: " + error);
            }
        }

        static byte[] Fetch(string url)
        {
            if (url.StartsWith("file://")) return File.ReadAllBytes(Uri.UnescapeDataString(url.Substring(7)));
            if (!url.StartsWith("http://") && !url.StartsWith("https://")) throw new IOException("unsupported URL");
            if (Application.internetReachability == NetworkReachability.NotReachable) throw new IOException("Cannot resolve destination host");
            foreach (var m in mounts)
            {
                if (!url.StartsWith(m.Key)) continue;
                string rel = Uri.UnescapeDataString(url.Substring(m.Key.Length).Split('?')[0]).TrimStart('/');
                while (rel.Contains("//")) rel = rel.Replace("//", "/");
                string path = Path.GetFullPath(Path.Combine(m.Value, rel));
                if (!path.StartsWith(Path.GetFullPath(m.Value)) || !File.Exists(path)) throw new IOException("404 Not Found");
                return File.ReadAllBytes(path);
            }
            return http.GetByteArrayAsync(url).GetAwaiter().GetResult();
        }

        public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }

        public Texture2D texture { get { return Texture2D.Decode(bytes, Path.GetFileName(url)); } }

        public void LoadImageIntoTexture(Texture2D tex) { tex.CopyFrom(texture); }

        public static string UnEscapeURL(string s) { return Uri.UnescapeDataString(s); }

        /// <summary>Releases the downloaded data; the request can't be read after it.</summary>
        public void Dispose() { bytes = null; }
    }
}
