// Replacement for the app's native Android downloader plug-in
// (downloader.contrastvr.welmeno.com.contrastvr_downloader.DownloadManager). It does the real
// work: it reads the feed it is given, downloads one item at a time from a FIFO queue, fetching
// through WWW and writing the files at a simulated 1024 bytes per second of game time, and lays
// the item out as the app reads it: content/<id>/content.json (the feed item with "type" and
// local file names), its files, then the empty file "sentinel". A gallery's images go to
// content/<gallery>/<image>/, a single image's file beside its content.json. It waits while
// paused or without a usable network and calls back the "DownloadManager" object.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace StandIn.Android
{
    public class DownloadManager
    {
        const double BytesPerSecond = 1024;

        class Job
        {
            public string id, dir;
            public readonly List<KeyValuePair<string, JObject>> docs = new List<KeyValuePair<string, JObject>>();
            public readonly List<KeyValuePair<string, string>> urls = new List<KeyValuePair<string, string>>();
            public List<KeyValuePair<string, byte[]>> files;
            public long total, written;
            public int file, offset;
            public double credit;
            public string lastPercent;
        }

        readonly Dictionary<string, KeyValuePair<string, JObject>> items = new Dictionary<string, KeyValuePair<string, JObject>>();
        readonly Dictionary<string, JObject> images = new Dictionary<string, JObject>();
        readonly List<string> waiting = new List<string>();
        readonly List<KeyValuePair<string, string>> outbox = new List<KeyValuePair<string, string>>();
        readonly Action tick;
        readonly int bornFrame;
        Job current;
        bool paused, wifiOnly, announced, networkChanged;
        string waitReason;

        public DownloadManager(Activity activity)
        {
            tick = Tick;
            bornFrame = Engine.Frame;
            Network.Changed += () => networkChanged = true;
            if (Application.persistentDataPath != null) Directory.CreateDirectory(Root);
            Hook();
        }

        static string Root { get { return Path.GetDirectoryName(Application.persistentDataPath) + "/content"; } }

        /// <summary>Registers the per-frame work unless it is registered (Engine.Reset clears the tickers).</summary>
        void Hook() { if (!Engine.tickers.Contains(tick)) Engine.tickers.Add(tick); }

        // ------------------------------------------------------------------ called by the app

        /// <summary>Reads the feed's videos, images and galleries (arrays or keyed objects).</summary>
        public void constructContentList(string feedJson)
        {
            items.Clear();
            images.Clear();
            // Without a feed (the app started offline) the list stays empty.
            if (feedJson == null) return;
            var feed = JObject.Parse(feedJson);
            foreach (var v in Entries(feed["videos"])) Add(v, "VIDEO");
            foreach (var i in Entries(feed["images"])) { Add(i, "IMAGE"); if ((string)i["id"] != null) images[(string)i["id"]] = i; }
            foreach (var g in Entries(feed["galleries"])) Add(g, "GALLERY");
            Engine.Log("downloader: content list of " + items.Count + " items");
        }

        public void download(string id)
        {
            Hook();
            if (id == null || !items.ContainsKey(id)) { Engine.Log("downloader: unknown id " + id + ", ignored"); return; }
            if (isDownloaded(id) || isDownloading(id) || isQueued(id)) { Engine.Log("downloader: " + id + " already downloaded or queued"); return; }
            if (current == null) Begin(id);
            else
            {
                waiting.Add(id);
                Engine.Log("downloader: queued " + id);
                SendQueue();
            }
        }

        public void cancel(string id)
        {
            if (id == null) return;
            if (isDownloading(id))
            {
                Engine.Log("downloader: cancel " + id + " (removes its partial folder)");
                current = null;
                DeleteFolder(id);
                Next();
            }
            else if (waiting.Remove(id))
            {
                Engine.Log("downloader: cancel " + id + " (was queued)");
                SendQueue();
            }
        }

        public void delete(string id)
        {
            if (id == null) return;
            if (isDownloading(id) || isQueued(id)) cancel(id);
            Engine.Log("downloader: delete " + id);
            DeleteFolder(id);
        }

        public bool isDownloaded(string id) { return id != null && File.Exists(Path.Combine(Root, id, "sentinel")); }
        public bool isQueued(string id) { return id != null && waiting.Contains(id); }
        public bool isDownloading(string id) { return id != null && current != null && current.id == id; }

        public void setDownloadOverWifiOnly(bool wifiOnly)
        {
            this.wifiOnly = wifiOnly;
            Engine.Log("downloader: Wi-Fi only " + (wifiOnly ? "on" : "off"));
        }

        public void pauseDownloads() { paused = true; Engine.Log("downloader: paused"); }
        public void resumeDownloads() { paused = false; Hook(); Engine.Log("downloader: resumed"); }

        // ------------------------------------------------------------------ the queue

        void Begin(string id)
        {
            current = Plan(id);
            waitReason = null;
            Engine.Log("downloader: start " + id);
            SendQueue();
            Send("sendDownloadingId", id);
        }

        void Next()
        {
            if (waiting.Count > 0)
            {
                string id = waiting[0];
                waiting.RemoveAt(0);
                Begin(id);
            }
            else
            {
                current = null;
                SendQueue();
                Send("sendDownloadingId", "");
            }
        }

        void SendQueue()
        {
            var ids = new List<string>();
            if (current != null) ids.Add(current.id);
            ids.AddRange(waiting);
            Send("sendQueue", string.Join(";", ids));
        }

        void Send(string method, string message) { outbox.Add(new KeyValuePair<string, string>(method, message)); }

        /// <summary>Null when the download may run, else why it waits.</summary>
        string WaitReason()
        {
            if (paused) return "paused";
            if (wifiOnly) return Network.Wifi ? null : "no Wi-Fi (Wi-Fi only)";
            return Network.Wifi || Network.Data ? null : "no network";
        }

        void Tick()
        {
            if ((!announced && Engine.Frame > bornFrame) || networkChanged)
            {
                announced = true;
                networkChanged = false;
                Send("onNetworkStateChanged", Network.Wifi + ";" + Network.Data);
                // The app pauses the queue when Wi-Fi-only is set without Wi-Fi and counts on the
                // downloader to go on when Wi-Fi returns.
                if (paused && wifiOnly && Network.Wifi) { paused = false; Engine.Log("downloader: resumed on Wi-Fi"); }
            }
            if (current != null) Work(current);
            var messages = outbox.ToList();
            outbox.Clear();
            foreach (var m in messages) UnityPlayer.UnitySendMessage("DownloadManager", m.Key, m.Value);
        }

        void Work(Job job)
        {
            string reason = WaitReason();
            if (reason != null)
            {
                if (reason != waitReason) Engine.Log("downloader: " + job.id + " waiting: " + reason);
                waitReason = reason;
                return;
            }
            if (waitReason != null) Engine.Log("downloader: " + job.id + " continues");
            waitReason = null;
            if (job.files == null && !Fetch(job)) return;

            job.credit += BytesPerSecond * Time.deltaTime;
            while (job.file < job.files.Count)
            {
                var f = job.files[job.file];
                int n = (int)Math.Min((long)job.credit, f.Value.Length - job.offset);
                if (n == 0 && f.Value.Length > 0) break;
                using (var s = new FileStream(f.Key, job.offset == 0 ? FileMode.Create : FileMode.Append)) s.Write(f.Value, job.offset, n);
                job.offset += n; job.written += n; job.credit -= n;
                if (job.offset < f.Value.Length) break;
                job.file++; job.offset = 0;
            }

            float percent = job.total == 0 ? 100f : 100f * job.written / job.total;
            string p = percent.ToString("0.##", CultureInfo.InvariantCulture);
            if (p != job.lastPercent) Send("updateDownloadProgress", job.id + ";" + p);
            job.lastPercent = p;
            if (job.file < job.files.Count) return;

            File.WriteAllBytes(Path.Combine(job.dir, "sentinel"), new byte[0]);
            Engine.Log("downloader: complete " + job.id);
            Send("downloadComplete", job.id);
            Next();
        }

        /// <summary>Fetches every file of the job and writes its content.json files; false if a fetch failed (the job is dropped).</summary>
        bool Fetch(Job job)
        {
            var files = new List<KeyValuePair<string, byte[]>>();
            foreach (var u in job.urls)
            {
                var www = new WWW(u.Key);
                if (www.error != null)
                {
                    Engine.Log("downloader: " + job.id + " failed: " + www.error);
                    current = null;
                    DeleteFolder(job.id);
                    Next();
                    return false;
                }
                files.Add(new KeyValuePair<string, byte[]>(u.Value, www.bytes));
            }
            DeleteFolder(job.id);
            foreach (var d in job.docs)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(d.Key));
                File.WriteAllText(d.Key, d.Value.ToString(Formatting.None));
            }
            foreach (var f in files) Directory.CreateDirectory(Path.GetDirectoryName(f.Key));
            job.files = files;
            job.total = files.Sum(f => (long)f.Value.Length);
            Engine.Log("downloader: fetched " + job.id + " (" + files.Count + " files, " + job.total + " bytes), writing");
            return true;
        }

        static void DeleteFolder(string id)
        {
            string dir = Path.Combine(Root, id);
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
        }

        // ------------------------------------------------------------------ the layout

        /// <summary>What to write for an item: its content.json files and which URL goes to which file.</summary>
        Job Plan(string id)
        {
            var entry = items[id];
            var job = new Job { id = id, dir = Path.Combine(Root, id) };
            var o = (JObject)entry.Value.DeepClone();
            o["type"] = entry.Key;
            Localize(job, o, "thumbnail", job.dir);
            Localize(job, o, "astc_thumbnail", job.dir);
            if (entry.Key == "VIDEO")
            {
                var rep = Preferred(o["representations"] as JArray);
                if (rep != null) Localize(job, rep, "download_url", job.dir);
            }
            else if (entry.Key == "IMAGE")
            {
                Localize(job, o, "image_url", job.dir);
                o.Remove("astc_image_url");
            }
            else
            {
                foreach (var imageId in (o["images"] as JArray ?? new JArray()).Select(t => (string)t))
                {
                    if (imageId == null || !images.TryGetValue(imageId, out var feedImage)) { Engine.Log("downloader: gallery " + id + " lists unknown image " + imageId); continue; }
                    var img = (JObject)feedImage.DeepClone();
                    img["type"] = "IMAGE";
                    string sub = Path.Combine(job.dir, imageId);
                    Localize(job, img, "image_url", sub);
                    img.Remove("astc_image_url");
                    job.docs.Add(new KeyValuePair<string, JObject>(Path.Combine(sub, "content.json"), img));
                }
            }
            job.docs.Insert(0, new KeyValuePair<string, JObject>(Path.Combine(job.dir, "content.json"), o));
            return job;
        }

        /// <summary>Queues the URL in o[key] for download into dir and puts its local file name in its place.</summary>
        static void Localize(Job job, JObject o, string key, string dir)
        {
            string url = (string)o[key];
            if (string.IsNullOrEmpty(url)) return;
            string name = Path.GetFileName(Uri.UnescapeDataString(url.Split('?', '#')[0]));
            job.urls.Add(new KeyValuePair<string, string>(url, Path.Combine(dir, name)));
            o[key] = name;
        }

        /// <summary>The app's rule: AMBIX beats TBE beats STEREO; later wins in a tier; AMBIX with OPUS ends the search.</summary>
        static JObject Preferred(JArray reps)
        {
            JObject best = null;
            int rank = -1;
            foreach (var rep in (reps ?? new JArray()).OfType<JObject>())
            {
                string format = ((string)rep["audio_format"] ?? "").ToUpperInvariant();
                string codec = ((string)rep["audio_codec"] ?? "").ToUpperInvariant();
                if (format.StartsWith("AMBIX") && rank <= 2)
                {
                    rank = 2; best = rep;
                    if (codec == "OPUS") break;
                }
                else if (format.StartsWith("TBE") && rank <= 1) { rank = 1; best = rep; }
                else if (format == "STEREO" && rank <= 0) { rank = 0; best = rep; }
            }
            return best;
        }

        void Add(JObject item, string type)
        {
            string id = (string)item["id"];
            if (id != null && !items.ContainsKey(id)) items[id] = new KeyValuePair<string, JObject>(type, item);
        }

        static IEnumerable<JObject> Entries(JToken list)
        {
            if (list is JArray a) return a.OfType<JObject>();
            if (list is JObject o) return o.Properties().Select(p => p.Value).OfType<JObject>();
            return Enumerable.Empty<JObject>();
        }
    }
}
