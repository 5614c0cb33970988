/*
 * Controls the download, cancel and delete buttons and the progress text for the current content
 * item. Start destroys the object unless DeeplinkManager has consumed its deep link, then
 * registers with DownloadManager and picks one of four display states. Each state method sets
 * every element, so only one set of controls is visible at a time. Button handlers switch the
 * state first and then ask DownloadManager to queue or cancel. Delete instead records the id in
 * Helpers and leaves the scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using ControllerSelection;
using System.Collections;
using TMPro;
using UnityEngine.EventSystems;

public class ContentManagement : MonoBehaviour {
	public GameObject downloadButton; 
	public GameObject deleteButton;
	public GameObject cancelButton;
	public GameObject deleteConfirmation;
	public TextMeshPro progressText;

	public bool buttonSelected;

	// Use this for initialization
	void Start () {
		if(!DeeplinkManager.instance.consumed)
		{
			Destroy(this.gameObject);
			return;
		}
		buttonSelected = false;
		downloadButton.layer = 5;
		deleteButton.layer = 5;
		cancelButton.layer = 5;
		var deleteNo = deleteConfirmation.transform.Find("DeleteNoButton").gameObject;
		var deleteYes = deleteConfirmation.transform.Find ("DeleteYesButton").gameObject;
		deleteNo.layer = 5;
		deleteYes.layer = 5;

		DownloadManager.instance.contentManagement = this;
		
		bool isDownloaded = DownloadManager.instance.isContentDownloaded(DownloadManager.instance.getCurrentContentId());
		bool isDownloading = DownloadManager.instance.isDownloading(DownloadManager.instance.getCurrentContentId());
		bool isQueued = DownloadManager.instance.isQueued(DownloadManager.instance.getCurrentContentId());
		// Downloaded is checked first. A null story id also shows the downloaded state, so content
		// outside a story offers delete rather than download.
		if (isDownloaded || DownloadManager.instance.getCurrentStoryId() == null)
		{
			showDownloadedState();
		} else if (isDownloading || isQueued)
		{
			showDownloadingState();
		}
		else
		{
			showNotDownloadedState();
		}
		SfxPlayer.setupSounds(downloadButton);
		SfxPlayer.setupSounds(deleteButton);
		SfxPlayer.setupSounds(cancelButton);
		SfxPlayer.setupSounds(deleteNo);
		SfxPlayer.setupSounds(deleteYes);
	}

	private void showNotDownloadedState()
	{
		downloadButton.SetActive(true);
		deleteButton.SetActive(false);
		cancelButton.SetActive(false);
		progressText.text = string.Empty;
		progressText.gameObject.SetActive(false);
		deleteConfirmation.SetActive (false);
	}

	private void showDownloadingState()
	{
		downloadButton.SetActive(false);
		deleteButton.SetActive(false);
		cancelButton.SetActive(true);
		// While DownloadManager waits for a connection, the waiting text is shown, and
		// updateProgress leaves it in place.
		if (!DownloadManager.instance.waitingForConnection)
		{
			progressText.text = Strings.DOWNLOADING;
		} else
		{
			progressText.text = Strings.WAITING_FOR_CONNECTION;
		}
		
		progressText.gameObject.SetActive(true);
		deleteConfirmation.SetActive (false);
	}

	public void showDownloadedState()
	{
		downloadButton.SetActive(false);
		deleteButton.SetActive(true);
		cancelButton.SetActive(false);
		progressText.text = string.Empty;
		progressText.gameObject.SetActive(false);
		deleteConfirmation.SetActive (false);
	}

	public void showConfirmDeleteState()
	{
		downloadButton.SetActive(false);
		deleteButton.SetActive(false);
		cancelButton.SetActive(false);
		progressText.text = string.Empty;
		progressText.gameObject.SetActive(false);
		deleteConfirmation.SetActive (true);
	}

	public void updateProgress(float progress)
	{
		if (!DownloadManager.instance.waitingForConnection)
		{
			// The cast truncates, so 42.9 shows as 42%.
			progressText.text = ((int)progress) + "%";
		}
	}

	public void downloadComplete()
	{
		showDownloadedState();
	}

	public void downloadContent()
	{
		showDownloadingState();

		// The state switches before queuing, so the cancel button appears immediately.
		DownloadManager.instance.queueDownload(DownloadManager.instance.getCurrentContentId());
	}

	public void cancelDownload()
	{
		showNotDownloadedState();
		DownloadManager.instance.cancelDownload(DownloadManager.instance.getCurrentContentId());
	}

	public void deleteDownload()
	{
		if(VideoPlayerController.instance)
		{
			// The player is released before the scene changes. No file is deleted here; only its
			// id is recorded in Helpers.delayedDeleteContentId.
			VideoPlayerController.instance.release ();
		}
		Helpers.delayedDeleteContentId = DownloadManager.instance.getCurrentContentId();

		if (DownloadManager.instance.getCurrentStoryId() == null)
		{
			StartCoroutine(TransitionToScene("HomeScene"));
		}
		else
		{
			StartCoroutine(TransitionToScene("StoryScene"));
		}

	}

	private IEnumerator TransitionToScene(string scene)
	{
		// Fades out through the OVRScreenFade on the main camera, waits one second and only then
		// starts the async load, so the camera must carry that component.
		Camera.main.GetComponent<OVRScreenFade>().FadeOut();
		yield return new WaitForSeconds(1);
		SceneManager.LoadSceneAsync(scene);
	}

	//---begin oculus go controls----

	public void selectButton()
	{
		// All six select and unselect handlers only set or clear the one shared buttonSelected
		// flag, and none is tied to a particular button.
		buttonSelected = true;
	}

	public void unSelectButton()
	{
		buttonSelected = false;
	}

	public void selectDeleteYes()
	{
		buttonSelected = true;
	}

	public void unSelectDeleteYes()
	{
		buttonSelected = false;
	}

	public void selectDeleteNo()
	{
		buttonSelected = true;
	}

	public void unSelectDeleteNo()
	{
		buttonSelected = false;
	}

	//---end oculus go controls---
}
