using UnityEngine;
using System.Collections;
using System.Net.Json;

/// <summary>
/// The first scene: logs in through the web API, hands the answer to the player's parse methods,
/// keeps the scene-wide settings (AutoClick) across scenes and opens the lobby. A failed login
/// shows its message and stays.
/// </summary>
public class start_sceneMaker : MonoBehaviour
{
	public UILabel messageLabel;

	void Start()
	{
		if (AutoClick.Instance == null)
		{
			GameObject settings = new GameObject("AutoClick");
			settings.AddComponent<AutoClick>();
			DontDestroyOnLoad(settings);
		}
		StartCoroutine(Login());
	}

	IEnumerator Login()
	{
		JsonObjectCollection jsonData = new JsonObjectCollection();
		jsonData.Add(new JsonNumericValue("channelType", 0));
		jsonData.Add(new JsonStringValue("channelRefId", PlayerPrefs.GetString("localId", string.Empty)));
		WWW www = WServer.GetInst().Request("auth/login", jsonData.ToString());
		yield return www;
		if (www.error != null)
		{
			ShowMessage(www.error);
			yield break;
		}

		PlayerManager player = PlayerManager.GetInst();
		int errorCode;
		string message;
		if (!player.ParseLoginData(www.text, out errorCode, out message))
		{
			ShowMessage(message);
			yield break;
		}
		player.ParseCharacterData(www.text);
		player.ParseEquipData(www.text);
		player.ParsePetData(www.text);

		Friend me = new Friend(player.GetId(), player.GetShowName(), player.GetTotalScore(), 0);
		me.SetMe();
		FriendManager.GetInst().SetMe(me);
		FriendManager.GetInst().AddFriend(me);

		Application.LoadLevel("SLobby");
	}

	void ShowMessage(string message)
	{
		messageLabel.text = message;
		print(message);
	}
}
