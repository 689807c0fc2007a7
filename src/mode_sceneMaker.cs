/*
 * Resets the gold reducer, refreshes the status bar and pushes "Mode" onto the scene stack on
 * start. Back, by Escape or button, pops the previous scene and fades to it, and Home clears the
 * stack and fades to Lobby.
 */
using UnityEngine;

public class mode_sceneMaker : MonoBehaviour
{
	public GameObject okPanelObject;

	void Start()
	{
		PlayerManager.GetInst ().SetGoldReducer (0);
		PlayerManager.GetInst().RefreshStatusBar ();
		PlayerManager.GetInst().PushSceneStep ("Mode");
	}

	void Update()
	{
		if(Input.GetKeyDown(KeyCode.Escape) && GameObject.Find("BackBtn").GetComponent<BoxCollider>().enabled)
		{
			OnBack();
		}	
	}

	public void OnBack()
	{
		// Disabling the collider blocks a second Escape press from popping another step during the
		// fade.
		GameObject.Find("BackBtn").GetComponent<BoxCollider>().enabled = false;
		string scene_name = PlayerManager.GetInst ().PopSceneStep ();
		AutoFade.LoadLevel(scene_name, 0.3f, 0.3f, Color.black);
	}
	
	public void OnHome()
	{
		PlayerManager.GetInst ().ClearSceneStep ();
		AutoFade.LoadLevel("Lobby", 0.3f, 0.3f, Color.black);
	}

	public void OpenOkPanel(string str)
	{
		okPanelObject.SetActive (true);
		
		GameObject ok_panel_body = okPanelObject.transform.FindChild ("Dialog").FindChild ("body").gameObject;
		ok_panel_body.GetComponent<UILabel> ().text = str;
	}
	
	public void OnOkPanelOkBtn()
	{
		okPanelObject.SetActive(false);
	}
}
