/*
 * Moves from the lobby to the League scene on click, or when AutoClick's social flag is set,
 * clearing that flag after use.
 */
using UnityEngine;

public class lobby_modeSelectBtn : MonoBehaviour {
	// Use this for initialization
	void Start () {
		
	}
		
	void LobbyMoveToLeague ()
	{
		UIButton uibtn = GetComponent<UIButton>();
		if (uibtn)
			uibtn.isEnabled = false;
		
		AutoFade.LoadLevel("League", 0.3f, 0.3f, Color.black );
	}
	
	void LateUpdate() {
		if (AutoClick.Instance.instantSocialClick) {
			LobbyMoveToLeague ();
			AutoClick.Instance.instantSocialClick = false;
		}
	}

	void OnClick ()
	{
		LobbyMoveToLeague ();
	}

}
