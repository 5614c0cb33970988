/*
 * Keeps a single instance alive across scene loads; any later copy destroys its whole GameObject
 * in Awake.
 */
using UnityEngine;

public class CameraInputSystem : MonoBehaviour {

	public static CameraInputSystem instance;

	void Awake()
	{
		if(instance)
		{
			DestroyImmediate(this.gameObject);
			return;
		}

		DontDestroyOnLoad (this.gameObject);
		instance = this;
	}
}
