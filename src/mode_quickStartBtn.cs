/*
 * Clicking the button shows a loading image and starts a coroutine that sends a room-join request
 * with league id 1 and channel 20 to the web server. On error it hides the loading image, shows
 * the error text in the scene maker's OK panel and reports the failure. On success it reads host
 * and port from data.room and connects the match server with ping testing switched on. Update
 * pumps the match server every frame, and LateUpdate fires one delayed click whenever the
 * auto-click sequential flag is set.
 */
using UnityEngine;
using System.Collections;
using System.Net.Json;
using System.Collections.Generic;

public class mode_quickStartBtn : MonoBehaviour
{
	public GameObject image_loading;						// 로딩이미지
	public mode_sceneMaker mode_scene_maker_script;

	// Use this for initialization
	void Start () {

	}

	void Update()
	{
		// Runs every frame, even before any click, so the connection opened in ParseMatchResult
		// can progress.
		MatchServer.GetInst().Update();
	}

	void OnClick()
	{
		image_loading.SetActive(true);
		StartCoroutine (MatchRequest());
	}

	IEnumerator MatchRequest()
	{
		JsonObjectCollection request_data = new JsonObjectCollection();
		
		request_data.Add(new JsonNumericValue("leagueCsvId", 1));
		request_data.Add(new JsonNumericValue ("channel", 20));
		string result_url = "room/join";
		WWW www = WServer.GetInst().RequestT(result_url, request_data.ToString());
		yield return www;
		if (www.error != null)
		{
			image_loading.SetActive(false);
			mode_scene_maker_script.OpenOkPanel(www.error);
			PlayerManager.GetInst().WebRequestNetError(www, result_url);
		}
		else
		{
			// 요청 처리.
			ParseMatchResult(www.text);
		}
	}

	void ParseMatchResult(string json)
	{
		print (json);
		JsonTextParser parser = new JsonTextParser();
		JsonObjectCollection _token = (JsonObjectCollection)parser.Parse(json);

		JsonObjectCollection _data = (JsonObjectCollection)_token ["data"];
		
		JsonObjectCollection _room = (JsonObjectCollection)_data ["room"];
		string host_address = _room["host"].GetValue().ToString();
		int port = int.Parse(_room["port"].GetValue().ToString());
		bool isStart = _room["isStart"].GetValue().ToString() == "True"? true: false;
		int userCnt = int.Parse(_room["userCnt"].GetValue().ToString());
	
		MatchServer.GetInst().m_isPingTest = true;
		MatchServer.GetInst().Connect(host_address, port);
		print (host_address + ":" + port);
	}

	// Auto Test
	void LateUpdate()
	{
		if (AutoClick.Instance.is_sequential_mode)
		{
			StartCoroutine(BtnClickAfterDelay());
			// Clearing the flag right after starting the coroutine yields one click per time the
			// flag is set, not one per frame.
			AutoClick.Instance.is_sequential_mode = false;
		}
	}

	IEnumerator BtnClickAfterDelay()
	{
		// The delay is held in milliseconds, so 1500 waits 1.5 seconds.
		yield return new WaitForSeconds(AutoClick.Instance.clickDelayMs / 1000f);
		OnClick();
	}
}
