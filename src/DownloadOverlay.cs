/*
 * Download overlay for one content panel. It shows downloading or waiting text based on
 * DownloadManager.waitingForConnection and tints its cancel mesh on select and unselect. On click
 * it cancels the parent panel's download and removes that panel.
 */
using UnityEngine;
using TMPro;

public class DownloadOverlay : MonoBehaviour {
	public TextMeshPro text;
	public GameObject cancelSelected;

	public void selectCancel(){
		cancelSelected.GetComponent<MeshRenderer>().material.color = Colors.secondaryDark;
	}
	public void unSelectCancel(){
		cancelSelected.GetComponent<MeshRenderer>().material.color = Color.black;
	}
	public void clickedCancel(){
		// Needs a ContentPanelTag on a parent and a HomeSceneController in the scene.
		string id = this.GetComponentInParent<ContentPanelTag> ().id;
		DownloadManager.instance.cancelDownload (id);
		FindObjectOfType<HomeSceneController>().removeStoryPanel(transform.parent.gameObject);

	}
	public void updateState(){
		if(DownloadManager.instance.waitingForConnection == false){
			this.text.text = Strings.DOWNLOADING;
		}else{
			this.text.text = Strings.WAITING_FOR_CONNECTION;
		}
	}

	public void Start()
	{
		SfxPlayer.setupSounds ( GetComponentInChildren<UnityEngine.EventSystems.EventTrigger>().gameObject);
	}
}
