/*
 * Keeps one persistent settings object that stores the last menu and a user-mode flag in
 * PlayerPrefs. Save_Prefs and Delete_Prefs are one-shot requests checked each frame. LoadPrefs
 * reads the last menu, defaulting to "Now", and sets the static flags that isUpToDate tests.
 */
using UnityEngine;
using System.Collections;
using System;

public class GlobalSettings : MonoBehaviour {

	public static string PREFS_LAST_MENU_KEY = "LastMenu";
	public bool initialized;
	public static GlobalSettings instance;
	[System.NonSerialized] public static bool bIsLoaded;
	public static bool bIsUpToDate;
	public bool lastMenuOnFirstLoad;


	[Serializable]
	public class last_menue{
		public int VideoSwipe;
		public int GalleryRotation;
		public string LastMenue = "Now";
	}
    public GlobalSettings.last_menue Last_Menue;

	[Serializable]
	public class other{
		public bool USERMODE;
	}
    public GlobalSettings.other Other;

	public bool Delete_Prefs;
	public bool Save_Prefs;

	void Awake () 
	{
			
		if(instance)
		{
			DestroyImmediate(this.gameObject);
		}else
		{
			DontDestroyOnLoad(this.gameObject);
			instance = this;
		}
	}

	void Start () {
		
		Save_Prefs = false;
	}
		
	// Update is called once per frame
	void Update () {

		// Each flag is cleared before acting, so every request runs once.
		if(Save_Prefs)
		{
			Save_Prefs = false;
			SavePrefs();
		}

		if(Delete_Prefs){
			Delete_Prefs = false;
			PlayerPrefs.DeleteAll();
		}
	}

	public string TryGetKey(string key)
	{
		print("TryGetKey " + key);

		return PlayerPrefs.HasKey(key) ? PlayerPrefs.GetString(key) : null;
	}
	public string TryGetKey(string key, string defaultValue)
	{
		return PlayerPrefs.HasKey(key) ? PlayerPrefs.GetString(key) : defaultValue;
	}
	public bool TryGetKey(string key, bool defaultValue)
	{
		// Expects the "True" or "False" text written by putBool; any other stored text makes
		// bool.Parse throw a FormatException.
		return PlayerPrefs.HasKey(key) ? bool.Parse (PlayerPrefs.GetString(key)) : defaultValue;
	}
	public void putBool(string key, bool value)
	{
		PlayerPrefs.SetString (key, value.ToString ());
	}
	public bool LoadPrefs()
	{
		Last_Menue.LastMenue = TryGetKey(PREFS_LAST_MENU_KEY,"Now");
		bIsLoaded = true;
		bIsUpToDate = true;
		return true;
	}

	public bool SavePrefs()
	{		
		// PlayerPrefs may only be used on the main thread, so the save runs as a coroutine there.
		this.StartCoroutine(savePrefsAsync());
		return true;
	}
			
	/// <summary>
	/// The body runs up to its yield inside StartCoroutine, so the values are written and saved
	/// before SavePrefs returns.
	/// </summary>
	public IEnumerator savePrefsAsync()
	{
		PlayerPrefs.SetString (PREFS_LAST_MENU_KEY, Last_Menue.LastMenue);
		if( Other.USERMODE){
			PlayerPrefs.SetInt ("USERMODE", 1);

		}else{
			PlayerPrefs.SetInt ("USERMODE", 0);

		}
        PlayerPrefs.Save();
        yield return true;
	}

	public bool isLoaded(){ return bIsLoaded; }
	/// <summary>
	/// Both flags are set together only by LoadPrefs.
	/// </summary>
	public bool isUpToDate() { return bIsLoaded && bIsUpToDate; }

	public bool SaveLastMenue(string str){			
		Last_Menue.LastMenue = str;
		// With no PlayerPrefs.Save call the key is written to disk only at the next save.
		PlayerPrefs.SetString (PREFS_LAST_MENU_KEY, Last_Menue.LastMenue);
		return true;
	}

}
