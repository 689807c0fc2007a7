/*
 * Drives the league screen. On entry it refreshes the status bar and records "League" as a scene
 * step. It leaves either forward to the Mode scene (by button, the Space key or an AutoClick flag)
 * or back to the scene popped from the step stack.
 */
using UnityEngine;

public class league_sceneMaker : MonoBehaviour {

	public GameObject waitPanel;

	void SetupCW() {

        PlayerManager.GetInst().RefreshStatusBar();
        PlayerManager.GetInst().PushSceneStep("League");
	}

	void Start () {
		SetupCW();
	}
	
	void Update () {
		if (Input.GetKeyDown (KeyCode.Space)) {
			OnBaseLeagueClick ();
		}
		
		// Back key handling
		if( Input.GetKeyDown (KeyCode.Escape) 
		   && GameObject.Find("BackBtn").GetComponent<BoxCollider>().enabled == true)
			OnBack ();
	}
	
	public void OnBaseLeagueClick ()
	{
		waitPanel.SetActive(true);
		AutoFade.LoadLevel("Mode", 0.3f, 0.3f, Color.black);
	}

	public void OnBack ()
	{
		// Disabling the back collider first also makes the Escape check in Update fail, so a
		// second back press cannot pop another step during the fade.
		GameObject.Find("BackBtn").GetComponent<BoxCollider>().enabled = false;
		waitPanel.SetActive(true);
		AutoFade.LoadLevel(PlayerManager.GetInst().PopSceneStep(), 0.3f, 0.3f, Color.black);
	}

	void LateUpdate() {
		if (AutoClick.Instance.instantGame) {
			OnBaseLeagueClick ();
			AutoClick.Instance.instantGame = false;
		}
	}
}
