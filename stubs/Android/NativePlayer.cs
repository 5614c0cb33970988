// Stand-in for the native ExoPlayer-based video player plug-in
// (com.twobigears.exoexample.NativePlayer). It plays no pixels and no sound: it reads the
// duration and frame size from the media it is given (a DASH manifest's mediaPresentationDuration
// and first video Representation; an MP4's mvhd and first visual tkhd), advances the position
// with game time while playing (a stream only while the network is up; it reports buffering when
// the network goes and ready when it is back) and calls back the
// "VideoPlayerController" object: onPlayerStateChanged ("2" buffering, "3" ready, "4" ended),
// onVideoSizeChanged("WxH") and onRenderedFirstFrame.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using UnityEngine;

namespace StandIn.Android
{
    public class NativePlayer
    {
        const float PrepareTime = 0.5f;

        readonly Action tick;
        readonly List<KeyValuePair<string, string>> outbox = new List<KeyValuePair<string, string>>();
        bool streaming, preparing, ready, playing, ended, stalled;
        float prepareLeft;
        double position;
        long duration;
        int width, height;

        public NativePlayer(Activity activity) { tick = Tick; }

        public void init(string audioFormat, string codec) { }

        public void setSurface(IntPtr surface) { }

        /// <summary>Reads the media's duration and size, then prepares: buffering (streams), ready after 0.5 s.</summary>
        public void setDataSource(string path)
        {
            streaming = path.StartsWith("http://") || path.StartsWith("https://");
            position = 0; duration = 0; width = height = 0;
            ready = ended = preparing = stalled = false;
            try
            {
                if (streaming)
                {
                    var www = new WWW(path);
                    if (www.error != null) throw new IOException(www.error);
                    ReadManifest(www.text);
                }
                else ReadMp4(File.ReadAllBytes(path.StartsWith("file://") ? Uri.UnescapeDataString(path.Substring(7)) : path));
                if (duration <= 0 || width <= 0 || height <= 0) throw new InvalidDataException("no duration or frame size found");
            }
            catch (Exception ex)
            {
                duration = 0;
                Engine.Log("player: error: cannot read " + path + ": " + ex.Message);
                return;
            }
            Engine.Log(string.Format(CultureInfo.InvariantCulture, "player: setDataSource {0} ({1:0.###} s, {2}x{3})",
                path, duration / 1000.0, width, height));
            preparing = true;
            prepareLeft = PrepareTime;
            if (streaming) Send("onPlayerStateChanged", "2");
            if (!Engine.tickers.Contains(tick)) Engine.tickers.Add(tick);
        }

        public void play()
        {
            playing = true;
            Engine.Log(string.Format(CultureInfo.InvariantCulture, "player: play at {0:0.000} s", position / 1000));
        }

        public void pause()
        {
            playing = false;
            Engine.Log(string.Format(CultureInfo.InvariantCulture, "player: pause at {0:0.000} s", position / 1000));
        }

        public void seekTo(long ms)
        {
            position = Math.Max(0, Math.Min(ms, duration));
            if (position < duration) ended = false;
            Engine.Log(string.Format(CultureInfo.InvariantCulture, "player: seek to {0:0.000} s", position / 1000));
        }

        public long getDuration() { return duration; }
        public long getPosition() { return (long)position; }
        public float getProgress() { return duration == 0 ? 0f : (float)(position / duration); }

        public void release()
        {
            playing = preparing = false;
            Engine.tickers.Remove(tick);
            outbox.Clear();
            Engine.Log("player: release");
        }

        public void setViewerAngles(float yaw, float pitch, float roll) { }

        // ------------------------------------------------------------------ frames

        void Send(string method, string message) { outbox.Add(new KeyValuePair<string, string>(method, message)); }

        void Tick()
        {
            bool online = !streaming || Network.Wifi || Network.Data;
            if (preparing && online && (prepareLeft -= Time.deltaTime) <= 0)
            {
                preparing = false;
                ready = true;
                Send("onPlayerStateChanged", "3");
                Send("onVideoSizeChanged", width + "x" + height);
                Send("onRenderedFirstFrame", "");
            }
            else if (ready && !ended && stalled == online)
            {
                // A stream stalls without network (buffering) and is ready again when it is back.
                stalled = !online;
                Send("onPlayerStateChanged", stalled ? "2" : "3");
            }
            else if (ready && playing && !ended && online)
            {
                position = Math.Min(duration, position + Time.deltaTime * 1000.0);
                if (position >= duration)
                {
                    playing = false;
                    ended = true;
                    Engine.Log("player: ended at " + (duration / 1000.0).ToString("0.000", CultureInfo.InvariantCulture) + " s");
                    Send("onPlayerStateChanged", "4");
                }
            }
            var messages = outbox.ToList();
            outbox.Clear();
            foreach (var m in messages) UnityPlayer.UnitySendMessage("VideoPlayerController", m.Key, m.Value);
        }

        // ------------------------------------------------------------------ media

        /// <summary>DASH: MPD@mediaPresentationDuration (ISO 8601) and the first video Representation's size.</summary>
        void ReadManifest(string xml)
        {
            var mpd = XDocument.Parse(xml).Root;
            duration = (long)Math.Round(XmlConvert.ToTimeSpan((string)mpd.Attribute("mediaPresentationDuration")).TotalMilliseconds);
            foreach (var rep in mpd.Descendants().Where(e => e.Name.LocalName == "Representation"))
            {
                var set = rep.Parent;
                string mime = (string)rep.Attribute("mimeType") ?? (string)set.Attribute("mimeType") ?? (string)set.Attribute("contentType") ?? "video";
                int w = (int?)rep.Attribute("width") ?? (int?)set.Attribute("width") ?? 0;
                int h = (int?)rep.Attribute("height") ?? (int?)set.Attribute("height") ?? 0;
                if (mime.StartsWith("video") && w > 0 && h > 0) { width = w; height = h; return; }
            }
        }

        /// <summary>MP4: moov/mvhd (timescale, duration) and the first trak/tkhd with a frame size.</summary>
        void ReadMp4(byte[] b)
        {
            foreach (var moov in Boxes(b, 0, b.Length).Where(x => x.type == "moov"))
                foreach (var box in Boxes(b, moov.start, moov.end))
                {
                    if (box.type == "mvhd")
                    {
                        bool v1 = b[box.start] == 1;
                        long timescale = U32(b, box.start + (v1 ? 20 : 12));
                        long units = v1 ? U32(b, box.start + 24) << 32 | U32(b, box.start + 28) : U32(b, box.start + 16);
                        if (timescale > 0) duration = units * 1000 / timescale;
                    }
                    else if (box.type == "trak" && width == 0)
                        foreach (var tkhd in Boxes(b, box.start, box.end).Where(x => x.type == "tkhd"))
                        {
                            int at = tkhd.start + (b[tkhd.start] == 1 ? 88 : 76);
                            int w = (int)(U32(b, at) >> 16), h = (int)(U32(b, at + 4) >> 16);
                            if (w > 0 && h > 0) { width = w; height = h; }
                        }
                }
        }

        /// <summary>The boxes in b[from, to): type and payload range.</summary>
        static IEnumerable<(string type, int start, int end)> Boxes(byte[] b, int from, int to)
        {
            for (int at = from; at + 8 <= to;)
            {
                long size = U32(b, at);
                string type = System.Text.Encoding.ASCII.GetString(b, at + 4, 4);
                int header = 8;
                if (size == 1) { size = U32(b, at + 8) << 32 | U32(b, at + 12); header = 16; }
                else if (size == 0) size = to - at;
                if (size < header || at + size > to) yield break;
                yield return (type, at + header, (int)(at + size));
                at += (int)size;
            }
        }

        static long U32(byte[] b, int at)
        {
            if (at + 4 > b.Length) throw new InvalidDataException("truncated box");
            return (long)b[at] << 24 | (long)b[at + 1] << 16 | (long)b[at + 2] << 8 | b[at + 3];
        }
    }
}
