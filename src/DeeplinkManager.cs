using UnityEngine;

/// <summary>
/// Singleton holding the content id the app was launched with. consumed starts true when the launch
/// intent carries no "contentId" extra, so the normal home flow runs.
/// </summary>
public class DeeplinkManager : MonoBehaviour {
	public static DeeplinkManager instance;

	public string contentId;
	public bool consumed;

	private void Awake()
	{
		// The first instance survives scene loads, so the launch intent is read only once.
		if(instance) {
			DestroyImmediate(this.gameObject);
		} else {
			DontDestroyOnLoad(this.gameObject);
			instance = this;

			var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject intent = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity").Call<AndroidJavaObject>("getIntent");
			contentId = intent.Call<string>("getStringExtra", "contentId");
			consumed = string.IsNullOrEmpty(contentId);
		}
	}
}
