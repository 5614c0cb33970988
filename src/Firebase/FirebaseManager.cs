/*
 * Fetches the content feed for a channel, parses it into a ContentList and answers id lookups on
 * it. Start skips the request when the device reports no internet; otherwise it downloads the
 * channel JSON and hands it to constructContentList, which also keeps the raw text in json. ready
 * becomes true however loading ends, and failed tells callers whether content was loaded. One
 * instance persists across scenes, and Reload swaps the channel and reloads the startup scene. The
 * data classes are JsonUtility targets with helpers that prefer astc paths when set and pick a
 * video's audio representation.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Firebase;
using System;
using UnityEngine.SceneManagement;
using SimpleJSON;

public class FirebaseManager : MonoBehaviour {
	public const string CHANNEL_RELEASE="published";
	public const string CHANNEL_STAGING="draft";
	public const string CHANNEL_DEV="dev";
	/// <summary>
	/// Static, so it survives the destroy in Reload; it is set to the release channel when still
	/// null at Start.
	/// </summary>
	public static string channel;
	public static FirebaseManager instance;
	public const string baseURL = "https://content-feed.example/v2/";
		
	public ContentList contentList;
	public bool ready;

	public bool failed;
	public string json;

	private void Awake()
	{
		ready = false;
		failed = false;
		if(instance)
		{
			DestroyImmediate(this.gameObject);
		}else
		{
			DontDestroyOnLoad(this.gameObject);
			instance = this;
		}
	}

	/// <summary>
	/// Destroying the old instance first lets a FirebaseManager loaded with StartupScene pass the
	/// Awake check and fetch the new channel.
	/// </summary>
	public static void Reload(string newChannel){
        Destroy(instance.gameObject);
		channel = newChannel;
		SceneManager.LoadScene ("StartupScene");
	}

	/// <summary>
	/// Videos are checked before images and galleries, so an id found in several lists resolves to
	/// the first match; collections are not checked, and an unknown id gives null.
	/// </summary>
	public string getContentType(string id){
		Video video = this.getVideo(id);
		if(video != null){
			return Strings.VIDEO;
		}
		Image image = this.getImage(id);
		if(image != null){
			return Strings.IMAGE;
		}
		Gallery gallery = this.getGallery(id);
		if(gallery != null){
			return Strings.GALLERY;
		}
		return null;
	}
	public Collection getCollection(string id){
		foreach(var collection in this.contentList.collections){
			if(collection.id == id){
				return collection;
			}
		}
		return null;
	}
	public Video getVideo(string id){
		foreach(var video in this.contentList.videos){
			if(video.id == id){
				return video;
			}
		}
		return null;
	}
	public Image getImage(string id){
		foreach(var image in this.contentList.images){
			if(image.id == id){
				return image;
			}
		}
		return null;
	}
	public Gallery getGallery(string id){
		foreach(var gallery in this.contentList.galleries){
			if(gallery.id == id){
				return gallery;
			}
		}
		return null;
	}

	/// <summary>
	/// Each element becomes a Content, then for each position i from 0 to count-1 the first item
	/// whose order is i is taken. Orders 2,0,1 come out as 0,1,2. With orders 1 and 2, only the
	/// order-1 item is kept, because 2 is out of range, and duplicate orders keep only the first
	/// item.
	/// </summary>
	public List<Content> constructOrderedCollectionContent (string json)
	{
		var orderedContent = new List<Content>();
		var content = new List<Content>();

		var dict = JSON.Parse(json);
		foreach (JSONNode contentObj in dict)
		{
			Content contentItem = JsonUtility.FromJson<Content>(contentObj.ToString());
			content.Add (contentItem);
		}
		for(int i = 0; i < content.Count; i++){
			foreach(var contentItem in content){
				if(contentItem.order == i){
					orderedContent.Add (contentItem);
					break;
				}
			}
		}
		return orderedContent;
	}

	public void constructContentList (string json)
	{
		// Stored so DownloadManager can pass the same feed to the native downloader.
		this.json = json;
		// A fresh list replaces the old one, so a second call does not append duplicates.
		contentList = new ContentList(); // Create new content list
		var dict = JSON.Parse(json);

		foreach (JSONNode collectionObj in dict["collections"])
		{
			Collection collection = JsonUtility.FromJson<Collection>(collectionObj.ToString());
			// content is NonSerialized, so JsonUtility skips it; it is filled here from the nested
			// content node.
			collection.content = constructOrderedCollectionContent (collectionObj["content"].ToString());
			contentList.collections.Add (collection);
		}
		foreach (JSONNode galleryObj in dict["galleries"])
		{
			Gallery gallery = JsonUtility.FromJson<Gallery>(galleryObj.ToString());
			contentList.galleries.Add (gallery);
		}
		foreach (JSONNode imageObj in dict["images"])
		{
			Image image = JsonUtility.FromJson<Image>(imageObj.ToString());
			contentList.images.Add (image);
		}
		foreach(JSONNode liveCollObj in dict["live_collections"])
		{
			LiveCollection liveCol = JsonUtility.FromJson<LiveCollection>(liveCollObj.ToString());
			contentList.live_collections.Add(liveCol);
		}
		foreach (JSONNode videoObj in dict["videos"])
		{
			Video video = JsonUtility.FromJson<Video>(videoObj.ToString());
			contentList.videos.Add (video);
		}
		contentList.configuration = JsonUtility.FromJson<Configuration>(dict["configuration"].ToString());
	}

	private IEnumerator Start()
	{
		// With no network, loading ends at once with failed set and no request made.
		if(Application.internetReachability == NetworkReachability.NotReachable){
			ready = true;
			failed = true;
			yield break;
		}

		if(channel == null){
			channel = CHANNEL_RELEASE;
		}

		// For channel draft, the request path ends in /channels/draft/.json.
		var url = FirebaseManager.baseURL + "/channels/" + FirebaseManager.channel + "/.json";
		WWW www = new WWW(url); 
		yield return www;

		// On error the manager still becomes ready, with failed showing that contentList was not
		// rebuilt.
		if (www.error != null) {
			www.Dispose();
			ready = true;
			failed = true;
			yield break;
		} else {
			this.constructContentList (www.text);
			www.Dispose();
		}
		ready = true;
	}

}

namespace Firebase {
/// <summary>
/// The lists start empty, so lookups before a feed loads find nothing.
/// </summary>
[Serializable]
public class ContentList {
	public Configuration configuration;
	public List<Collection> collections = new List<Collection>();
	public List<Gallery> galleries = new List<Gallery>();
	public List<LiveCollection> live_collections = new List<LiveCollection>();
	public List<Image> images = new List<Image>();
	public List<Video> videos = new List<Video>();
}

[Serializable]
public class Configuration {
	public AutoPlay autoplay;
}
[Serializable]
public class AutoPlay {
	public string duration;
	public string start_time;
}
[Serializable]
public class Collection{
	[NonSerialized]
	public List<Content> content;
	public string description;
	public string id;
	public string thumbnail;
	public string title;
	public string astc_thumbnail;
	public string default_content;
    public Collection()
    {
    }
    /// <summary>
    /// An astc path, from the feed or setThumbnail, takes precedence over thumbnail; the same rule
    /// holds in the other data classes.
    /// </summary>
    public string getThumbnail(){
		if(astc_thumbnail != null){
			return astc_thumbnail;
		}
		return thumbnail;
	}
	internal void setThumbnail (string path)
	{
		astc_thumbnail = path;
	}
}

[Serializable]
public class Content{
	public string id;
	public string type;
	public int order;
}

[Serializable]
public class Gallery{
	public string description;
	public string id;
	public List<String> images;
	public string thumbnail;
	public string title;
	public string astc_thumbnail;

	public string getThumbnail(){
		if(astc_thumbnail != null){
			return astc_thumbnail;
		}
		return thumbnail;
	}
	internal void setThumbnail (string path)
	{
		astc_thumbnail = path;
	}
}

[Serializable]
public class LiveCollection{
	public string id;
	public int order;
}

[Serializable]
public class Image{
	public List<Credit> credits;
	public string description;
	public string id;
	public string display_format;
	public string image_url;
	public string prod_date;
	public string publish_date;
	public string size;
	public string thumbnail;
	public string title;
	public string astc_image_url;
	public string astc_thumbnail;

	public string getImageUrl(){
		if(astc_image_url != null){
			return astc_image_url;
		}
		return image_url;
	}
	public string getThumbnail(){
		if(astc_thumbnail != null){
			return astc_thumbnail;
		}
		return thumbnail;
	}
	internal void setThumbnail (string path)
	{
		astc_thumbnail = path;
	}
	public void setImageUrl (string url)
	{
		astc_image_url = url;
	}
}
[Serializable]
public class Video{
	public List<Credit> credits;
	public string description;
	public int duration;
	public string id;
	public string prod_date;
	public string publish_date;
	public string thumbnail;
	public string title;
	public string astc_thumbnail;
	public List<Representation> representations;

	/// <summary>
	/// Cache for getPreferredRepresentation; when no representation matches it stays null and the
	/// search repeats on the next call.
	/// </summary>
	private Representation preferredRepresentation = null;

	public string getThumbnail(){
		if(astc_thumbnail != null){
			return astc_thumbnail;
		}
		return thumbnail;
	}
	internal void setThumbnail (string path)
	{
		astc_thumbnail = path;
	}
	/// <summary>
	/// Upper-cased formats starting with Strings.AMBIX rank 2, those starting with Strings.TBE rank
	/// 1, and exact Strings.STEREO ranks 0. A later match of equal or higher rank replaces the
	/// pick, and an AMBIX match with codec Strings.OPUS ends the search. For STEREO, AMBIX,
	/// AMBIX+OPUS, TBE the third wins. For AMBIX then TBE the first stays, since rank 1 cannot
	/// replace rank 2.
	/// </summary>
	public Representation getPreferredRepresentation ()
	{
		if(preferredRepresentation == null){
			var rank = -1;
			foreach(var rep in this.representations){
				var format = rep.audio_format.ToUpper();
				var codec = rep.audio_codec.ToUpper();
				if(format.StartsWith(Strings.AMBIX) && rank <= 2){
					rank = 2;
					preferredRepresentation = rep;
					if(codec == Strings.OPUS){
						break;
					}
				}else
				if(format.StartsWith(Strings.TBE) && rank <= 1){
					rank = 1;
					preferredRepresentation = rep;
				}else
				if(format == Strings.STEREO && rank <= 0){
					rank = 0;
					preferredRepresentation = rep;
				}
			}
		}
		return this.preferredRepresentation;
	}
}

[Serializable]
public class Representation{
	public string audio_codec;
	public string audio_format;
	public Resolution resolution;
	public StreamUrl stream_url;
	public string size;
	public string download_url;
	public string display_format;
}
[Serializable]
public class Resolution{
	public int width;
	public int height;
}
[Serializable]
public class StreamUrl{
	public string dash;
	public string hls;
}
[Serializable]
public class Credit{
	public string name;
	public string position;
}

}
