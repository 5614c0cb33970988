/*
 * Checks how FirebaseManager orders a collection's content and resolves a content id to its type.
 * The manager sits on a fresh GameObject and is called directly, with no launch.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class FeedTests
    {
        /// <summary>
        /// Content entries sit out of order and live_collections are reversed. The three media
        /// arrays are left empty so the test can splice entries in by replacing their exact text,
        /// so this spacing must stay as it is.
        /// </summary>
        const string Feed = @"{
            ""collections"": [
                {""id"": ""c1"", ""title"": ""One"", ""content"": [
                    {""id"": ""v2"", ""type"": ""VIDEO"", ""order"": 2},
                    {""id"": ""g0"", ""type"": ""GALLERY"", ""order"": 0},
                    {""id"": ""i1"", ""type"": ""IMAGE"", ""order"": 1}]},
                {""id"": ""c2"", ""title"": ""Two"", ""content"": [
                    {""id"": ""v9"", ""type"": ""VIDEO"", ""order"": 1},
                    {""id"": ""v8"", ""type"": ""VIDEO"", ""order"": 0}]}],
            ""galleries"": [], ""images"": [], ""videos"": [],
            ""live_collections"": [{""id"": ""c2"", ""order"": 1}, {""id"": ""c1"", ""order"": 0}],
            ""configuration"": {""autoplay"": {""duration"": ""10"", ""start_time"": ""12""}}
        }";

        [Fact]
        public void OrderingKeepsTheFirstOfEachOrderFromZeroUpAndTypesAreLookedUpVideosFirst()
        {
            var manager = new GameObject("Firebase Manager").AddComponent<FirebaseManager>();
            // Orders 3, 1 and 2 are expected to give only b then c, dropping a. In the next call x
            // and y share order 0, so only x is kept, followed by z.
            Assert.Equal(new[] { "b", "c" }, manager.constructOrderedCollectionContent(
                @"[{""id"":""a"",""order"":3},{""id"":""b"",""order"":1},{""id"":""c"",""order"":2}]").Select(c => c.id));
            Assert.Equal(new[] { "x", "z" }, manager.constructOrderedCollectionContent(
                @"[{""id"":""x"",""order"":0},{""id"":""y"",""order"":0},{""id"":""z"",""order"":1}]").Select(c => c.id));

            manager.constructContentList(Feed.Replace(@"""galleries"": [], ""images"": [], ""videos"": []",
                @"""galleries"": [{""id"": ""g0""}, {""id"": ""both""}], ""images"": [{""id"": ""i1""}, {""id"": ""both""}], ""videos"": [{""id"": ""v2""}]"));
            Assert.Equal("VIDEO", manager.getContentType("v2"));
            Assert.Equal("IMAGE", manager.getContentType("i1"));
            Assert.Equal("GALLERY", manager.getContentType("g0"));
            // The id both is listed both as a gallery and as an image, and it is expected to
            // resolve to IMAGE; an id found in no list gives null.
            Assert.Equal("IMAGE", manager.getContentType("both"));
            Assert.Null(manager.getContentType("nothing"));
        }
    }
}
