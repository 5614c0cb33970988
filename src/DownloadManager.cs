/*
 * Connects Unity to a native Android downloader. Start creates the native object and gives it the
 * content JSON. Requests (download, cancel, delete, status queries) go out by content id, and
 * semicolon-separated messages come back with progress, completion, the queue and the network
 * state. Those messages update the shared queue, the active download id and the connection flags,
 * and they refresh whatever ContentManagement screen and DownloadOverlay panels exist. setIds
 * records the content being viewed, so that screen only reacts to messages whose id matches.
 */
using UnityEngine;
using TMPro;
using System.IO;
using Firebase;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

public class DownloadManager : MonoBehaviour {
	private AndroidJavaObject nativeDownloader;
	public static DownloadManager instance;
	/// <summary>
	/// Id of the content open on the management screen; incoming ids are compared with it to decide
	/// whether that screen gets updates.
	/// </summary>
	private string currentContentId;

	private string currentStoryId;
	public ContentManagement contentManagement;
	public DownloadOverlay downloadOverlay;

	public List<string> queuedIds;
	public string downloadingId;

	/// <summary>
	/// Set whenever the network state does not allow downloads under the current Wi-Fi-only
	/// setting; DownloadOverlay.updateState reads it.
	/// </summary>
	public bool waitingForConnection;

	public bool downloadOverWifiOnly { get; private set; }

	private void Awake ()
	{
		// A second copy destroys itself, so the first instance, kept across scene loads, stays the
		// only one.
		if(instance) {
			DestroyImmediate(this.gameObject);
		} else { 
			DontDestroyOnLoad(this.gameObject);
			instance = this;
		}
	}

	private void OnApplicationPause ()
	{
		// clear out any unfinished downloads
		
		var directory = new DirectoryInfo(Application.persistentDataPath.Remove(Application.persistentDataPath.LastIndexOf('/')) + "/content/");

		// Scans a content folder beside the persistent data path (for a data path X/files it is
		// X/content/) and treats each subfolder name as a content id; a folder that is not
		// downloaded, downloading or queued is deleted through the native side.
		foreach(var d in directory.GetDirectories()){
			if(!isContentDownloaded(d.Name) && !isDownloading(d.Name) && !isQueued(d.Name)){
				deleteDownload(d.Name);
			}
		}
	}
		
	public void setIds(string storyId, string contentId)
	{
		this.currentContentId = contentId;
		this.currentStoryId = storyId;
	}
	
	public string getCurrentStoryId()
	{
		return this.currentStoryId;
	}

	public string getCurrentContentId()
	{
		return this.currentContentId;
	}

	public void enableDownloadOverWifiOnly()
	{
		// hasWifi comes from the last network message and stays false until one arrives, so
		// enabling the setting before then pauses downloads.
		nativeDownloader.Call("setDownloadOverWifiOnly", new object[] { true });
		downloadOverWifiOnly = true;
		if(!hasWifi){
			pauseDownloader();
		}
	}
	public void disableDownloadOverWifiOnly()
	{
		nativeDownloader.Call("setDownloadOverWifiOnly", new object[] { false });
		downloadOverWifiOnly = false;
		// Any connection satisfies the relaxed setting, so waiting ends; downloads are resumed
		// whatever the flags say.
		if(hasWifi || hasData){
			waitingForConnection = false;
		}
		resumeDownloader();
	}
	private void pauseDownloader(){
		nativeDownloader.Call("pauseDownloads");
		// The status text changes only when the viewed content is in the native queue, and
		// contentManagement must be assigned in that case.
		if(isDownloading(currentContentId) || isQueued(currentContentId)){
			contentManagement.progressText.text = Strings.WAITING_FOR_CONNECTION;
		}
	}
	private void resumeDownloader(){
		nativeDownloader.Call("resumeDownloads");
		if(isDownloading(currentContentId) || isQueued(currentContentId)){
			contentManagement.progressText.text = Strings.DOWNLOADING;
		}
	}
	private void Start(){
		queuedIds = new List<string>();
		// Created here, not in Awake; before Start, isContentDownloaded returns false while the
		// other queries have no object to call.
		this.nativeDownloader = new AndroidJavaObject("downloader.contrastvr.welmeno.com.contrastvr_downloader.DownloadManager", GetActivity());

		// Passes whatever raw JSON FirebaseManager last stored, so its instance must exist by now.
		UpdateNativeContentList();
	}


	public void UpdateNativeContentList(){
		nativeDownloader.Call("constructContentList", FirebaseManager.instance.json);
	}

	public void queueDownload(string id)
	{
		AnalyticsHelper.DownloadQueued(id);
		nativeDownloader.Call("download", id);
	}

	public void cancelDownload(string id)
	{
		AnalyticsHelper.DownloadCancelled(id);
		nativeDownloader.Call("cancel", id);
	}

	public void deleteDownload(string id)
	{
		AnalyticsHelper.DeleteContent(id);
        nativeDownloader.Call("delete", id);
	}

	public bool isContentDownloaded(string id)
	{
		if(this.nativeDownloader == null)
			return false;
		return this.nativeDownloader.Call<bool>("isDownloaded", id);
	}

	public bool isQueued(string id){
		return this.nativeDownloader.Call<bool>("isQueued", id);
	}

	public bool isDownloading(string id)
	{
		return this.nativeDownloader.Call<bool>("isDownloading", id);
	}
		
	public void updateDownloadProgress(string msg)
	{
		// The message is "id;percent". For "abc;42.7", the screen gets 42.7 if abc is the viewed
		// content, and the active download's overlay shows 42% because the cast truncates.
		string[] data = msg.Split(';');
		string id = data[0];
		float progress = float.Parse(data[1]);
		if(id == currentContentId && contentManagement) // we are viewing the current downloading content so we need to update the progress
		{
			contentManagement.updateProgress(progress);
		}
		if(downloadOverlay){
			this.downloadOverlay.text.text = (int)progress + "%";
		}
	}

	public void downloadComplete(string id)
	{
		AnalyticsHelper.DownloadCompleted(id);
		if(id == currentContentId && contentManagement) // we are viewing the current downloading content so we need to update the UI state for the content management screen
		{
			contentManagement.downloadComplete();
		}
		// Only the first panel with a matching id is handled; the loop stops there whether or not
		// that panel had an overlay.
		var panels = GameObject.FindObjectsOfType<ContentPanelTag>();
		foreach(var panel in panels) // regardless of whether or not we are viewing this content we need to update the download overlay
		{
			if(panel.id == id)
			{
				if(panel.gameObject.GetComponentInChildren<DownloadOverlay>())
				{
					GameObject.Destroy(panel.gameObject.GetComponentInChildren<DownloadOverlay>().gameObject);
				}
				break;
			}
		}

	}

	public void sendQueue(string msg){
		queuedIds = new List<string>();
		// An empty message still splits into one empty id, so queuedIds[0] is empty and
		// sendDownloadingId clears the list again.
		string[] ids = msg.Split(';');
		foreach(var id in ids){
			queuedIds.Add (id);
		}
		if(queuedIds.Count > 0){
			sendDownloadingId(queuedIds[0]);
		}
	}
	public void sendDownloadingId(string id){
		downloadingId = id;
		if(downloadingId == string.Empty){
			queuedIds.Clear ();
		}
		getDownloadOverlay();
	}

	public bool hasWifi;
	public bool hasData;

	public void onNetworkStateChanged(string networkState)
	{

		// The message is "wifi;data" as booleans. "false;true" means mobile data only, which
		// counts as a connection unless Wi-Fi-only is on.
		string[] states = networkState.Split(';');
		hasWifi =  bool.Parse(states[0]);
		hasData = bool.Parse(states[1]);

		if(VideoPlayerController.instance && !isContentDownloaded(currentContentId)) // if we are viewing video we need to update the error message for the user
		{
			VideoPlayerController.instance.showNoInternetMessage(!hasWifi && !hasData);
		}

		// In Wi-Fi-only mode downloads wait whenever Wi-Fi is absent; otherwise they wait only
		// when both Wi-Fi and data are absent.
		if(downloadOverWifiOnly)
		{
			if(!hasWifi )
			{
				waitingForConnection = true;
			}else
			{
				if(waitingForConnection)
				{
					waitingForConnection = false;
				}
			}
		}else
		{
			if(!hasWifi && !hasData)
			{
				waitingForConnection = true;
			}else
			{
				if(waitingForConnection)
				{
					waitingForConnection = false;
				}
			}
		}
		if(contentManagement){ // we are on the management screen so we need to update the state based on our network state
			contentManagement.progressText.text = waitingForConnection ? Strings.WAITING_FOR_CONNECTION : Strings.DOWNLOADING;
		}
		// Each active overlay re-reads waitingForConnection, so this must run after the flag is
		// settled above.
		foreach(var ds in GameObject.FindObjectsOfType<DownloadOverlay>())
		{
			ds.updateState ();
		}
	}
	public void getDownloadOverlay()
	{
		// FindObjectsOfTypeAll also returns inactive panels; if none matches, downloadOverlay
		// keeps its previous value.
		var panels = Resources.FindObjectsOfTypeAll<ContentPanelTag>();
		foreach(var panel in panels) // regardless of whether or not we are viewing this content we need to update the download overlay
		{
			if(panel.id == downloadingId)
			{
				downloadOverlay = panel.gameObject.GetComponentInChildren<DownloadOverlay>();
				break;
			}
		}
	}

	public bool isDownloaderActive(){
		// Null and empty both mean no download, matching the empty-id case in sendDownloadingId.
		return downloadingId != null && downloadingId != string.Empty;
	}

	public AndroidJavaObject GetActivity() {
		var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		return unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
	}
}
