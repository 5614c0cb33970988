/*
 * Calls ImageManager directly on a run launched offline to check least-recently-used eviction,
 * overlapping loads of one path, file names without a dot, and ASTC header parsing. Each test puts
 * a fixture PNG copy or hand-written ASTC bytes in a fresh temp folder. It then starts loadImage
 * coroutines and reads either the printed www: lines or the target materials.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>The rules that the image jobs rest on: the image cache and ASTC headers.</summary>
    public class ImageTests
    {
        /// <summary>
        /// Each call gets a GUID-named folder, so files written by different tests never share a
        /// path.
        /// </summary>
        static string Folder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "vrimages-" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Yields each load in turn, so the loads run one after another and the cache sees a fixed
        /// order of use.
        /// </summary>
        static IEnumerator LoadAll(params string[] paths)
        {
            foreach (string p in paths) yield return ImageManager.instance.loadImage(p, new MaterialTarget(new Material("m")));
        }

        [Fact]
        public void TheMemoryCacheDropsTheLeastRecentlyUsedPastFifty()
        {
            var run = new PlayerRun();
            run.Launch("wait 0.1", offline: true);
            string dir = Folder(), png = Path.Combine(System.AppContext.BaseDirectory, "feed", "media", "music-th.png");
            string[] files = Enumerable.Range(0, 52).Select(i => Path.Combine(dir, "f" + i + ".png")).ToArray();
            foreach (string f in files) File.Copy(png, f);

            ImageManager.instance.StartCoroutine(LoadAll(files.Take(51).ToArray()));
            Assert.Equal(51, (run.Output + run.Then("wait 10")).Split('\n').Count(l => l.Contains("www: file://")));
            int from = run.Output.Length;
            // f0 is used first, which makes f1 the least recently used. Loading f51 is expected to
            // evict f1, so the final f1 load reads from disk again while the f0 load does not.
            ImageManager.instance.StartCoroutine(LoadAll(files[0], files[51], files[0], files[1]));
            run.Then("wait 1");
            string output = run.Output.Substring(from);
            Assert.DoesNotContain("/f0.png", output);   // used again, so kept
            Assert.Contains("/f51.png", output);
            Assert.Contains("/f1.png", output);         // the least recently used went out
        }

        [Fact]
        public void OverlappingLoadsOfOneImageAndNamesWithoutADotReachTheirTargets()
        {
            var run = new PlayerRun();
            run.Launch("wait 0.1", offline: true);
            string dir = Folder(), png = Path.Combine(System.AppContext.BaseDirectory, "feed", "media", "music-th.png");
            File.Copy(png, Path.Combine(dir, "twice.png"));
            File.Copy(png, Path.Combine(dir, "nodot"));
            var mats = Enumerable.Range(0, 4).Select(i => new Material("m" + i)).ToArray();
            string twice = Path.Combine(dir, "twice.png");
            ImageManager.instance.StartCoroutine(ImageManager.instance.loadImage(twice, new MaterialTarget(mats[0])));
            ImageManager.instance.StartCoroutine(ImageManager.instance.loadImage(twice, new MaterialTarget(mats[1])));
            // Two loads of one path overlap, and loadImages gets the same dot-less path twice. All
            // four materials must still get a texture, and only two entries are cached, one per
            // distinct path.
            ImageManager.instance.StartCoroutine(ImageManager.instance.loadImages(new List<string> { Path.Combine(dir, "nodot"), Path.Combine(dir, "nodot") },
                new List<ImageManager.IImageTarget> { new MaterialTarget(mats[2]), new MaterialTarget(mats[3]) }));
            string output = run.Then("wait 0.5;key I");
            Assert.DoesNotContain("Exception", output);
            Assert.All(mats, m => Assert.NotNull(m.mainTexture));
            Assert.Contains("ImageManager : 2 images cached", output);
        }

        /// <summary>
        /// Writes a 16-byte header followed by zeroed block data. The header holds four magic
        /// bytes, then the block width and height both set to block and a block depth of 1. Width
        /// and height follow as little-endian three-byte fields, with only the low two bytes
        /// filled.
        /// </summary>
        static byte[] Astc(byte block, int width, int height, int dataBytes)
        {
            var bytes = new byte[16 + dataBytes];
            new byte[] { 0x13, 0xAB, 0xA1, 0x5C, block, block, 1 }.CopyTo(bytes, 0);
            bytes[7] = (byte)width; bytes[8] = (byte)(width >> 8);
            bytes[10] = (byte)height; bytes[11] = (byte)(height >> 8);
            return bytes;
        }

        [Fact]
        public void AstcHeadersGiveTheBlockFormatAndSize()
        {
            var run = new PlayerRun();
            run.Launch("wait 0.1", offline: true);
            string dir = Folder();
            // 300 x 6 in 6 x 6 blocks needs 50 x 1 blocks of 16 bytes, and 8 x 4 in 5 x 5 blocks
            // needs 2 x 1. 64 x 64 in 8 x 8 blocks needs 64 blocks, but short.astc carries only
            // one.
            File.WriteAllBytes(Path.Combine(dir, "six.astc"), Astc(6, 300, 6, 50 * 16));
            File.WriteAllBytes(Path.Combine(dir, "odd.astc"), Astc(5, 8, 4, 2 * 16));
            File.WriteAllBytes(Path.Combine(dir, "short.astc"), Astc(8, 64, 64, 16));
            var six = new Material("six");
            var odd = new Material("odd");
            ImageManager.instance.StartCoroutine(ImageManager.instance.loadImage(Path.Combine(dir, "six.astc"), new MaterialTarget(six)));
            ImageManager.instance.StartCoroutine(ImageManager.instance.loadImage(Path.Combine(dir, "odd.astc"), new MaterialTarget(odd)));
            ImageManager.instance.StartCoroutine(ImageManager.instance.loadImage(Path.Combine(dir, "short.astc"), null));
            run.Then("wait 0.5");
            string output = run.Output;

            var t = (Texture2D)six.mainTexture;
            Assert.Equal((300, 6, TextureFormat.ASTC_RGB_6x6), (t.width, t.height, t.format));
            // A header block size of 5 is expected to give the 4x4 format.
            Assert.Equal(TextureFormat.ASTC_RGB_4x4, ((Texture2D)odd.mainTexture).format);
            Assert.Contains("ImageManager: Unable to create texture : " + Path.Combine(dir, "short.astc"), output);
        }
    }
}
