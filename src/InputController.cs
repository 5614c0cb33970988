using UnityEngine;

public class InputController : MonoBehaviour {

	public GameObject LoadingSpinner;

	[Header("Gaze Input")]
	[Tooltip("Cursor canvas attached to active camera")]
	public GameObject GazeCursor;
	public GameObject GazePointer;

	[Header("Controllers")]
	public GameObject RightController;
	public GameObject LeftController;

	/// <summary>
	/// Static, so the call affects every instance. While false, Update switches everything off
	/// again each frame.
	/// </summary>
	static bool _ControlsEnabled = true;

	// Update is called once per frame
	void Update () {
		if (!_ControlsEnabled) {
			DisableControls ();
			return;
		}

		GazePointer.SetActive (true);

		// A controller shows both controller objects and hides the gaze cursor. Returning to None
		// re-enables the cursor but leaves the controller objects as they are.
		if (OVRInput.GetActiveController() == OVRInput.Controller.None) //enable gaze cursor if no controller is active
		{
			SetGazeInputActive (true); //Enable gaze cursor input when there are no controllers found (mobile)

		} else {
			SetGazeInputActive (false); //Disable gaze cursor input because of controllers
			SetControllerActive (true);
		}

	}

	void SetGazeInputActive(bool Active)
	{
		GazeCursor.SetActive (Active);
	}

	void SetControllerActive (bool Active)
	{

		RightController.SetActive (Active);
		LeftController.SetActive (Active);
	}

	void DisableControls ()
	{
		SetGazeInputActive (false);
		SetControllerActive (false);
		GazePointer.SetActive (false);
	}

	public static void SetControlsEnabled (bool Enabled)
	{
		_ControlsEnabled = Enabled;
	}
}
