/*
 * Error screen that fades in on start and quits the app on back.
 */
using UnityEngine;

public class OculusEntitlmentErrorSceneController : BaseSceneController{

    
    protected override void OnBackPressed()
    {
        Application.Quit();
    }

    
    private void Start()
    {
        base.Start();
        FadeIn();
    }
    
}
