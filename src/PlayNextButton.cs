/*
 * Finds the item that follows the current one in the current story's collection, wrapping from the
 * last item back to the first, and shows that item's title as a label. Hovering shows the label
 * and the title, then sizes a background to the title's width one frame later. A click waits for
 * the tap sound and cleans up any video scene controller. It then logs analytics and opens the
 * next item's gallery, image or video scene, or the startup scene when the device is offline and
 * the item is not downloaded. The click path reads the item stored by Start.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class PlayNextButton : MonoBehaviour {
	public GameObject playNextText;
	public GameObject nextContentTitleText;
	public GameObject bg;

	/// <summary>
	/// Set once by Start and read again by delayClicked to decide which scene to open.
	/// </summary>
	private Firebase.Content next = null;
	// Use this for initialization
	public void Start () {
		SfxPlayer.setupSounds(GetComponentInChildren<EventTrigger>().gameObject);
		// Hides the label, title and background until the pointer hovers.
		hoverEnd();

		// calculate the next content
		next = null;

		string storyId = DownloadManager.instance.getCurrentStoryId();
		string contentId = DownloadManager.instance.getCurrentContentId();

		// With no current story there is nothing to follow, so the button removes itself.
		if (storyId == null)
		{
			Destroy(gameObject);
			return;
		}

		Firebase.Collection col = FirebaseManager.instance.getCollection(storyId);

		// With three items and the current one at index 2, next wraps to index 0; with the current
		// one at index 0, next is index 1.
		for (int i = 0; i < col.content.Count; i++) {
			Firebase.Content content = col.content[i];
			if (content.id == contentId) {
				//last one
				if (i == col.content.Count - 1) {
					next = col.content[0];
				} else {
					next = col.content[i+1];
				}
				break;
			}
		}
		// The title is taken from the object that matches the content type; any other type leaves
		// the title text unchanged.
		var type = FirebaseManager.instance.getContentType(next.id);
		if (type == Strings.IMAGE) {
			Firebase.Image image = FirebaseManager.instance.getImage(next.id);
			nextContentTitleText.GetComponent<TextMeshPro>().text = image.title;
		}
		if (type == Strings.GALLERY) {
			Firebase.Gallery gallery = FirebaseManager.instance.getGallery(next.id);
			nextContentTitleText.GetComponent<TextMeshPro>().text = gallery.title;
		}
		if (type == Strings.VIDEO) {
			Firebase.Video video = FirebaseManager.instance.getVideo(next.id);
			nextContentTitleText.GetComponent<TextMeshPro>().text = video.title;
		}
	}

	public void hoverStart() {
		playNextText.SetActive(true);
		nextContentTitleText.SetActive(true);
		StartCoroutine(ShowBg());
	}

	public void hoverEnd() {
		playNextText.SetActive(false);
		nextContentTitleText.SetActive(false);
		bg.SetActive(false);
	}

	IEnumerator ShowBg() {
		// Adds a fitter if there is none, so the title's rect width follows its preferred text
		// width.
		var csf = nextContentTitleText.GetComponent<ContentSizeFitter>();
		if (csf == null) {
			csf = nextContentTitleText.AddComponent<ContentSizeFitter>();
		} 
		csf.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
		// wait a frame for content size to update
		yield return null;

		// If the fitted width is 4 and the title's x scale is 0.5, the background's x scale
		// becomes 4 * 0.5 + 0.3 = 2.3, with 0.3 as padding.
		float textWidth = nextContentTitleText.GetComponent<RectTransform>().sizeDelta.x;
		bg.transform.localScale = new Vector3(textWidth * nextContentTitleText.transform.localScale.x + 0.3f, bg.transform.localScale.y, 1);
		bg.SetActive(true);
	}

	public void clicked() {
		StartCoroutine(delayClicked());
	}

	public IEnumerator delayClicked() {
		// Waits for the tap sound's length so the sound can play before the scene changes.
		yield return new WaitForSeconds(SfxPlayer.getTapLength());

		VideoSceneController vsc;
		// Unity objects convert to bool, so this branch runs only when a live VideoSceneController
		// is found.
		if (vsc = FindObjectOfType<VideoSceneController>()) {
		 	// if coming from "play next" we are in a video. this will be cheaper than reloading the Video Scene.
			vsc.cleanup();
		}
		

		var type = FirebaseManager.instance.getContentType(next.id);
		AnalyticsHelper.NextClicked(DownloadManager.instance.getCurrentContentId(), DownloadManager.instance.getCurrentStoryId(), next.id);
		if (type == Strings.IMAGE) {
			Firebase.Image image = FirebaseManager.instance.getImage(next.id);
			AnalyticsHelper.ContentSelected(AnalyticsHelper.CONTENT_TYPE_IMAGE, image.id, image.title, DownloadManager.instance.getCurrentStoryId(), string.Empty);
			OpenImage(image.id);
		}
		if (type == Strings.GALLERY) {
			Firebase.Gallery gallery = FirebaseManager.instance.getGallery(next.id);
			AnalyticsHelper.ContentSelected(AnalyticsHelper.CONTENT_TYPE_GALLERY, gallery.id, gallery.title, DownloadManager.instance.getCurrentStoryId(), string.Empty);
			OpenPhotoGallery(gallery.id);
		}
		if (type == Strings.VIDEO) {
			Firebase.Video video = FirebaseManager.instance.getVideo(next.id);
			AnalyticsHelper.ContentSelected(AnalyticsHelper.CONTENT_TYPE_VIDEO, video.id, video.title, DownloadManager.instance.getCurrentStoryId(), string.Empty);
			// Background music is stopped only for video, not for images or galleries.
			SfxPlayer.instance.stopBgm();
			OpenVideo(video);
		}
	}

	public BaseSceneController getSceneController() {
		// Returns the gallery scene's controller if one exists, otherwise the video scene's
		// controller.
		GallerySceneController gsc = FindObjectOfType<GallerySceneController>();
		if (gsc) return gsc;
		return FindObjectOfType<VideoSceneController>();
	}

	public void OpenPhotoGallery(string galleryId) {


		// Opening needs either internet access or a downloaded copy; if neither is available, the
		// Firebase manager object is destroyed and the app goes back to the startup scene.
		if (Helpers.hasInternet() || DownloadManager.instance.isContentDownloaded(galleryId))
		{
			DownloadManager.instance.setIds(DownloadManager.instance.getCurrentStoryId(), galleryId);

			GallerySceneController.SetGalleryData(DownloadManager.instance.getCurrentStoryId(), galleryId);

			getSceneController().OpenScene("GalleryScene");
		} else {
			Destroy(FirebaseManager.instance.gameObject);
			getSceneController().OpenScene("StartupScene");
		}
	}

	public void OpenImage(string imageId) {
		if (Helpers.hasInternet() || DownloadManager.instance.isContentDownloaded(imageId))
		{
			DownloadManager.instance.setIds(DownloadManager.instance.getCurrentStoryId(), imageId);
			GallerySceneController.SetImageData(DownloadManager.instance.getCurrentStoryId(), imageId);

			getSceneController().OpenScene("GalleryScene");
		} else {
		Destroy(FirebaseManager.instance.gameObject);
			getSceneController().OpenScene("StartupScene");
		}
	}

	public void OpenVideo(Firebase.Video v) {
		if (Helpers.hasInternet() || DownloadManager.instance.isContentDownloaded(v.id))
		{
			Firebase.Representation preferredRep = v.getPreferredRepresentation();

			DownloadManager.instance.setIds(DownloadManager.instance.getCurrentStoryId(), v.id);

			// The display format is lowercased before it is compared, so any value other than the
			// linear one opens in 360 mode.
			VideoPlayerController.MODE mode = (preferredRep.display_format.ToLower() == Strings.LINEAR) ? VideoPlayerController.MODE.LINEAR : VideoPlayerController.MODE.VR_360;

			VideoSceneController.SetVideoData(DownloadManager.instance.getCurrentStoryId(), v.id, mode);

			AnalyticsHelper.VideoView(v.id, v.title, preferredRep.display_format);

			getSceneController().OpenScene("VideoScene");
		} else {
			Destroy(FirebaseManager.instance.gameObject);
			getSceneController().OpenScene("StartupScene");
		}
	}
}
