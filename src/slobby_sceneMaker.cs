/*
 * Runs the lobby scene. Start plays lobby music, reports scores when signed in, and then walks a
 * chain of one-at-a-time popups through NextPageStep: the post-game gold box, unlocked characters,
 * the review request and the ad revival offer. The close handler of each popup calls NextPageStep
 * again. Update pumps the match server every frame, refreshes the timed reward buttons once a
 * second, and counts down in a matched room until the room master sends the start message. Web
 * calls run as coroutines that show the shared preLoading panel and report failures through
 * OpenOkPanel.
 */
using System.Collections;
using System.Collections.Generic;
using System.Net.Json;
using UnityEngine;
using UnityEngine.Advertisements;

using UnityEngine.Cloud.Analytics;

public class slobby_sceneMaker : MonoBehaviour
{
	public GameObject preLoading;
	public GameObject okDialog;
	public GameObject exitDialog;
	public GameObject rewardGoldBox;
	public GameObject optDialog;
	public GameObject playDialog;
	public GameObject rwHint;
	public GameObject unlockBox;
	public GameObject statisticsPanel;
	public GameObject creditPanel;
	public GameObject nickDialog;
	public GameObject roomIdDialog;
	public GameObject flyScore;
	public UIInput nickInput;
	public UIToggle optMuteBgm;
	public UIToggle optMuteSound;
	public UILabel timeRewardSecondsLabel;
	/// <summary>
	/// Lobby character instance made by RefreshCurCharObj. Each refresh destroys and replaces it,
	/// and OpenCharUnlock hides it while the unlock popup is open.
	/// </summary>
	GameObject curRenderedChar = null;
	public GameObject goldResult;
	public GameObject goldBoxOkBtn;
	public UILabel userGold;
	public GameObject adHint;
	public SmoothMoves.BoneAnimation rewardAni;
	public GameObject retireDialog;

	/// <summary>
	/// Switches OnGoldBoxCheckOk between the opening animation (false) and the reset-and-close path
	/// (true).
	/// </summary>
	bool isGoldBoxOpened = false;
	/// <summary>
	/// Seconds left in the waiting countdown shown in the preLoading label. Start, an Escape cancel
	/// and a non-master reaching zero all reset it to 6. Setting it to 0 stops the countdown,
	/// because Update only ticks while it is above zero.
	/// </summary>
	int counter = 0;

	/// <summary>
	/// Collects frame time so SecondsUpdate runs about once a second. Start seeds it with
	/// Time.time, so if the scene loads after the first second of play, the first Update already
	/// fires a refresh.
	/// </summary>
	float deltaWaitingTimer = 0;
	/// <summary>
	/// True from Connected until the player cancels with Escape or FullRoomError runs. It gates the
	/// countdown in Update.
	/// </summary>
	bool isWaiting = false;

	/// <summary>
	/// Match attempts left. PlayWorld sets it to 3 and ConnectionFail counts it down, so there is
	/// one first try and at most two retries.
	/// </summary>
	int loadRemainCnt;
	/// <summary>
	/// Time since the last countdown tick. It is reset after each tick so that ticks come about one
	/// second apart.
	/// </summary>
	float LoadTimer = 0;
	
	/// <summary>
	/// Position in the popup chain. NextPageStep increments it before checking, so 0 means the
	/// chain starts at page 1. Any value above 4 does nothing.
	/// </summary>
	int page = 0;

	/// <summary>
	/// Set by SecondsUpdate once the time reward wait has run out. TimeRewardClick ignores clicks
	/// while it is false.
	/// </summary>
	bool canGetTimeReward = false;

	void Start () 
	{
		// Resets the per-scene state, because the same component starts fresh each time the lobby
		// scene loads.
		deltaWaitingTimer = Time.time;
		counter = 6;
		LoadTimer = 0;
		isWaiting = false;
		page = 0;
		// Gold held back for a ready room's chosen items is let go once the room is left.
		PlayerManager.GetInst().SetGoldReducer(0);

		// BGM 설정.
		if(PlayerPrefs.GetInt("muteBgm", 0) == 0)
		{
			// The in-game music is stopped and the lobby music looped only when BGM is not muted.
			// A muted player hears neither.
			SoundManager.GetSingleton().Stop("bgm_ingame");
			SoundManager.GetSingleton().Play("bgm_outgame", true);
		}
		// Records this scene in the player's scene history.
		PlayerManager.GetInst().PushSceneStep("SLobby");
		
		RefreshCurCharObj();
		SecondsUpdate();
		
		// 리더보드 업데이트.
		if( PlayerManager.GetInst().IS_GPGS_AUTHENTICATED)
		{
			// Scores are reported and the user change is run only when a local id is stored.
			// ChangeUser clears that id on success, so the next Start skips this block until it is
			// set again.
			if(PlayerPrefs.GetString("localId") != string.Empty)
			{
				long best = PlayerManager.GetInst().GetBestScore();
				string id = "YOUR_LEADERBOARD_BEST_SCORE_ID";

				Social.ReportScore( best, id, (bool success)=>{
					print("LeaderBoard1(ChangeUser) : " + success);
				});

				long surv = PlayerManager.GetInst().RepeatCount;
				Social.ReportScore( surv, "YOUR_LEADERBOARD_SURVIVAL_ID", (bool success)=>{
					print("LeaderBoard2(ChangeUser) : " + success);
				});

				StartCoroutine(ChangeUser());
			}	
		}
		
		
		// Starts the popup chain at page 1 before RefreshScene fills in the lobby labels.
		NextPageStep();
		RefreshScene();
    
    // Quest사용자 인경우 업데이트.
      if( PlayerManager.GetInst().IS_GPGS_AUTHENTICATED)
      {
        // Reports full progress on the survival achievement every time the lobby starts while
        // signed in.
        string id = "YOUR_ACHIEVEMENT_SURVIVAL_ID";

        double score = 100.0;
        Social.ReportProgress( id, score, (bool success)=>{
          print("Quest1 : " + success);
        });
      }
	}
	
	/// <summary>
	/// Swaps the lobby character for the currently equipped one. It clones the child named after
	/// the character from the prefab that CharManager returns, mirrors it with an x scale of -1,
	/// scales it by 130 and places it under Panel1.
	/// </summary>
	void RefreshCurCharObj()
	{
		if(curRenderedChar != null)
		{
			Destroy( curRenderedChar );

		}
		
		Character charInfo = PlayerManager.GetInst().GetCurCharacter().GetChar();
		GameObject preObj = CharManager.GetInst().GetCharObj(charInfo.GetName()) as GameObject;
		
		// The prefab must contain a child with exactly the character's name, or there is nothing
		// to clone.
		GameObject charObj =  Instantiate(preObj.transform.FindChild(charInfo.GetName()).gameObject) as GameObject;
		charObj.transform.parent = GameObject.Find("Panel1").transform;
		charObj.transform.localScale = new Vector3(-1,1,1)*130f;
		charObj.transform.localPosition  = new Vector3(18f, -135f, 0);
		
		curRenderedChar = charObj;
	}
	
	/// <summary>
	/// Walks the popup chain. Each page either opens its popup and stops, or calls itself to move
	/// on. For example, with no pending gold, no unlocked characters and reviewStep not 1, one call
	/// runs pages 1 to 3 and lands on the ad revival check at page 4. Popups resume the chain from
	/// ResetRewardGoldAni, RequestWebCharMount and the two review handlers.
	/// </summary>
	void NextPageStep()
	{
		page++;
		
		if(page == 1)
		{
			if(PlayerManager.GetInst().GetGoldAdder() > 0)
			{
				// 보상팝업 활성.
				OpenGoldBox(PlayerManager.GetInst().lastGameRank, PlayerManager.GetInst().GetGoldAdder());
			}
			else
			{
				NextPageStep();
			}
		}
		else if(page == 2)
		{
			// Only the head of the unlock list is shown here. OnCharUnlockOk steps through the
			// rest.
			if(PlayerManager.GetInst().questCharacterList.Count > 0)
			{
				// 신규해금 캐릭터 획득 팝업 활성.
				OpenCharUnlock(PlayerManager.GetInst().questCharacterList[0]);
			}
			else
			{
				NextPageStep();
			}
		}
		else if(page == 3)
		{
			if(PlayerPrefs.GetInt("reviewStep") == 1)
			{
				// 리뷰 부탁 팝업 활별.
				OpenReviewBox();
			}
			else
			{
				NextPageStep();
			}
		}
		else if(page == 4)
		{
			// Page 4 is the last step. If the revival panel opens, closing it does not advance the
			// page.
			if(!OpenAdRevivalCondition())
			{
				NextPageStep();
			}
		}
	}
	
	/// <summary>
	/// Refreshes both timed reward buttons from server time.
	/// </summary>
	void SecondsUpdate()
	{
		string btnUrl = string.Empty;
		string labelStr = string.Empty;
		
		// 시간보상버튼 갱신.
		int rewardTime = ExpTable.GetInst().GetTimeRewardTime(PlayerManager.GetInst().GetTimeRewardCnt());
		int serverTime = SubUtil.GetServerTime();
		// remainSec is the wait for the current reward count minus the time since the last reward.
		// For example, a 3600-second wait with 600 seconds gone leaves 3000 seconds, which is 50
		// minutes and shows as "00:50". The label shows hours and minutes and drops the seconds.
		int remainSec = rewardTime - (serverTime - PlayerManager.GetInst().GetLastTimeRewardTime());
		if(remainSec > 0)
		{
			// 대기.
			canGetTimeReward = false;
			int remainMin = remainSec / 60;
			int remainHour = remainMin / 60;
			labelStr = string.Format("{0:00}:{1:00}", remainHour, (remainMin % 60));
      btnUrl = "lobby_freelock_btn";
		}
		else
		{
			// 획득
			labelStr = "Free";
			canGetTimeReward = true;
			btnUrl = "lobby_freeopen_btn";
		}
		
		// 광고보상버튼 갱신.
		int adTermTime = ConstManager.GetInst().GetConstValue("AD_REWARD_TERM_SECONDS");
		// The ad hint is shown only after the ad reward term has fully passed since the last ad
		// reward.
		int adRemainTime = adTermTime - (serverTime - PlayerManager.GetInst().GetLastAdRewardTime());
		if(adRemainTime > 0){
			adHint.SetActive(false);
		}else{
			adHint.SetActive(true);
		}
		
		// 각종 텍스트 갱신.
		if(!rewardGoldBox.activeSelf)
		{
			timeRewardSecondsLabel.text = labelStr;
			// Both the button's normalSprite and its Background sprite are set, so the new look
			// survives hover and press states.
			timeRewardSecondsLabel.transform.parent.GetComponent<UIButton>().normalSprite = btnUrl;
			timeRewardSecondsLabel.transform.parent.FindChild("Background").GetComponent<UISprite>().spriteName = btnUrl;
		}
	}
	
	void Update () 
	{
		// Escape handling order: cancel matchmaking first, then close the play dialog, and
		// otherwise open the exit panel. Escape does nothing while the gold box is open.
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			if(preLoading.activeSelf == true)
			{
				// 매칭중일때 캔슬.
				counter = 6;
				MatchServer.GetInst().ExitRoom();
				preLoading.SetActive(false);
				isWaiting = false;
			}
			else if(playDialog.activeSelf == true)
			{
				// 플레이 선택창 닫기.
				playDialog.SetActive(false);
			}
			else if(rewardGoldBox.activeSelf == false)
			{
				// 종료 메시지.
				OpenExitPanel();
			}
		}
		
		deltaWaitingTimer += Time.deltaTime;
		if(deltaWaitingTimer >= 1.0f)
		{
			deltaWaitingTimer = 0;
			SecondsUpdate();
		}
		
		// The match server is pumped from this scene every frame, whether or not a match is in
		// progress.
		MatchServer.GetInst().Update();
		
		if(isWaiting)
		{
			LoadTimer += Time.deltaTime;
			// Runs once per second after Connected while the countdown is above zero. A non-empty
			// user token loads the Ready scene straight away. Otherwise the counter drops from 6
			// toward 0 and the label shows what is left.
			if(LoadTimer > 1f && counter > 0)
			{
				if(MatchServer.GetInst().m_userToken != string.Empty)
				{
					// 바로게임시작.
					counter = 0;
					AutoFade.LoadLevel("Ready", 0.3f, 0.3f, Color.black);
				}
				else
				{
					LoadTimer = 0;
					counter--;
					
					SetNoticeText(LanguageManager.GetInst().GetText("WAITINGPLAYERS", counter.ToString()));
					// At zero, only the room master starts the game, and it marks single play when
					// it is the only user. A non-master resets the counter to 6, so its countdown
					// starts over.
					if(counter == 0)
					{
						// 게임시작 메시지.
						if(UserManager.GetInst().IsRoomMaster())
						{
							if(UserManager.GetInst().GetUserCount() == 1)
							{
								// 1명 일드.
								PlayerManager.GetInst().IS_SINGLE_PLAY = true;
							}
							else{
								PlayerManager.GetInst().IS_SINGLE_PLAY = false;
							}
							
							// 게임시작 메시지 전송.
							GameStart();

							UnityAnalytics.CustomEvent("StartGame" + (PlayerManager.GetInst().IS_SINGLE_PLAY?"S":"M"), new Dictionary<string, object>
							                           {
								{"userCnt", UserManager.GetInst().GetUserCount()}
							});
						}
						else{
							counter = 6;
							PlayerManager.GetInst().IS_SINGLE_PLAY = false;
						}
						
						// The user count and play mode are recorded for master and non-master
						// alike once the countdown reaches zero.
						PlayerManager.GetInst().lastMatchUserCount = UserManager.GetInst().GetUserCount();
						// lastIsSinglePlay keeps IS_SINGLE_PLAY for the game being started.
						PlayerManager.GetInst().lastIsSinglePlay = PlayerManager.GetInst().IS_SINGLE_PLAY;
					}
				}
			}
		}
	}
	
	void GameStart()
	{
		// 맵 선택.
		MatchServer.GetInst().m_curMapName = MapManager.GetInst().ChoiceMap(4);
		
		MatchServer.GetInst().SendStartMsg();
	}


	public void GoToCharScene()
	{
		AutoFade.LoadLevel("Char", 0.3f, 0.3f, Color.black);
	}
	
	/// <summary>
	/// Loads the shop only when the player can afford a character pick. Otherwise the click does
	/// nothing.
	/// </summary>
	public void GoToShop()
	{
		int gold = ConstManager.GetInst().GetConstValue("CHARACTER_GACHA_GOLD");
		if(PlayerManager.GetInst().GetGold() >= gold)
		{
			AutoFade.LoadLevel("Shop", 0.3f, 0.3f, Color.black);
		}
	}
	
	void SetNoticeText(string notice)
	{
		// The notice label must be the second child of preLoading. OpenLoadingPanel and the
		// matchmaking steps both write to it.
		preLoading.transform.GetChild(1).GetComponent<UILabel>().text = notice;
	}
	
	public void PlayWorld()
	{
		playDialog.SetActive(false);
		preLoading.SetActive(true);

		// Allows three match attempts in total. ConnectionFail uses up the retries.
		loadRemainCnt = 3;

		SetNoticeText(LanguageManager.GetInst().GetText("SERVERCONNECTING"));

		StartCoroutine(MatchRequest());
	}
	
	public void PlayFriends()
	{
		playDialog.SetActive(false);
		roomIdDialog.SetActive(true);
		UIInput roomInput = roomIdDialog.transform.FindChild("inputBg").FindChild("idInput").GetComponent<UIInput>();
		// Fills in the last room id that OnRoomIdInputOk saved.
		roomInput.value = PlayerPrefs.GetString("roomId", string.Empty);
	}
	
	public void Play()
	{
		// Players who have not finished the tutorial are sent there instead of to the play dialog.
		if(PlayerPrefs.GetInt("tutorial", 0) == 0)
		{
			GoTutorial();
		}
		else{
			// Clears the token so that PlayWorld from the dialog sends a match request without a
			// token. OnRoomIdInputOk sets it again for a friends room.
			MatchServer.GetInst().m_userToken = string.Empty;
			playDialog.SetActive(true);
		}
	}
	
	/// <summary>
	/// Binds the signed-in social account to the server user with channel type 1. On success it
	/// clears the stored local id, keeps the social id as channelRefId and asks for a nickname if
	/// the player has none.
	/// </summary>
	IEnumerator ChangeUser()
	{
		JsonObjectCollection jsonData = new JsonObjectCollection();
		int provider = 1; // 1:Google, 2:Facebook
		jsonData.Add(new JsonNumericValue("channelType", provider));
		jsonData.Add(new JsonStringValue("channelRefId", Social.localUser.id));
		string procName = "auth/user";
		WWW www = WServer.GetInst().RequestT(procName, jsonData.ToString());
		yield return www;
		if(www.error != null)
		{
			preLoading.SetActive(false);
			OpenOkPanel(www.error);
			PlayerManager.GetInst().WebRequestNetError(www, procName);
		}
		else{
			// 세션정보 미리 초기화.
			PlayerPrefs.SetString("localId", string.Empty);
			
			// 채널아이디 새로 설정 갱신.
			PlayerManager.GetInst().channelRefId = Social.localUser.id;
			
			// GPGS
			print("ChangedUser");
			
			if(!PlayerManager.GetInst().IsNaming())
			{
				nickDialog.SetActive(true);
			}
		}
	}
	
	public void OnRoomIdInputCancel()
	{
		roomIdDialog.SetActive(false);
	}
	
	public void OnClosePlayPanel()
	{
		playDialog.SetActive(false);
	}
	
	/// <summary>
	/// Reads the typed room id from the input's label. An empty value is ignored and keeps the
	/// dialog open.
	/// </summary>
	public void OnRoomIdInputOk()
	{
		UILabel textBox = roomIdDialog.transform.FindChild("inputBg").FindChild("idInput").GetComponent<UIInput>().label;
		string roomId = textBox.text;
		if(roomId == string.Empty) return;
		
		// The room id becomes the match token, and it is saved for the next PlayFriends call.
		MatchServer.GetInst().m_userToken = roomId;
		PlayerPrefs.SetString("roomId", roomId);
		roomIdDialog.SetActive(false);
		
		PlayWorld();
	}
	
	public void OnNickInputCancel()
	{
		nickDialog.SetActive(false);
	}
	
	/// <summary>
	/// Checks the nickname locally before calling the server. The gold check applies only when a
	/// name already exists, so the first naming is free.
	/// </summary>
	public void OnNickInputOk()
	{
		UILabel textBox = nickDialog.transform.FindChild("inputBg").FindChild("idInput").GetComponent<UIInput>().label;
		string newName = textBox.text;
		if(newName == string.Empty) return;
		string returnMsg = SubUtil.CheckNickname(textBox);
		if(returnMsg != string.Empty)
		{
			OpenOkPanel(returnMsg);
			return;
		}
		
		if(PlayerManager.GetInst().IsNaming())
		{
			if(PlayerManager.GetInst().GetGold() < ConstManager.GetInst().GetConstValue("NICK_CHANGE_GOLD"))
			{
				OpenOkPanel(LanguageManager.GetInst().GetText("LACK_GOLD"));
				return;
			}
		}
		
		OpenLoadingPanel();
		
		StartCoroutine(RequestWebChangeNick(newName));
	}
	
	/// <summary>
	/// Maps server result codes to messages: 3 for a bad character, 4 for a duplicate name, 5 for
	/// lack of gold and 0 for success. Any other code only hides the loading panel.
	/// </summary>
	IEnumerator RequestWebChangeNick(string nick)
	{
		JsonObjectCollection jsonData = new JsonObjectCollection();
		string procName = "auth/changeName";
		jsonData.Add(new JsonStringValue("name", nick));
		WWW www = WServer.GetInst().RequestT(procName, jsonData.ToString());
		yield return www;
		if(www.error != null)
		{
			preLoading.SetActive(false);
			OpenOkPanel(www.error);
			PlayerManager.GetInst().WebRequestNetError(www, procName);
		}
		else{
			print(www.text);
			int rcode = 0;
			JsonTextParser parser = new JsonTextParser();
			JsonObjectCollection jsonRpt = (JsonObjectCollection) parser.Parse(www.text);
			string retMsg = string.Empty;
			SubUtil.FailCheckLog(jsonRpt, out rcode, out retMsg);
			preLoading.SetActive(false);
			if(rcode == 3)
			{
				OpenOkPanel(LanguageManager.GetInst().GetText("NOT_SPECIAL_CHAR"));
			}
			else if(rcode == 4)
			{
				OpenOkPanel(LanguageManager.GetInst().GetText("NICK_OVERLAP"));
			}
			else if(rcode == 5)
			{
				OpenOkPanel(LanguageManager.GetInst().GetText("LACK_GOLD"));
			}
			else if(rcode == 0)
			{
				nickDialog.SetActive(false);
				PlayerManager.GetInst().SetNick(nick);
				
				// 무료유무.
				if(PlayerManager.GetInst().IsNaming())
				{
					PlayerManager.GetInst().OffsetGold(-ConstManager.GetInst().GetConstValue("NICK_CHANGE_GOLD"));
				}
				else{
					PlayerManager.GetInst().SetIsNaming(true);
				}
				
				RefreshScene();
				
				// GPGS
				print("NickChanged");
			}
		}
	}
	
	/// <summary>
	/// Asks the web server for a room server. A token is sent only when one is set, which means a
	/// friends room. On success the reply goes to ParseMatchResult.
	/// </summary>
	IEnumerator MatchRequest()
	{
		JsonObjectCollection jsonData = new JsonObjectCollection();
		if(MatchServer.GetInst().m_userToken != string.Empty)
		{
			jsonData.Add(new JsonStringValue("token", MatchServer.GetInst().m_userToken));
		}
		string procName = "room/match";
		WWW www = WServer.GetInst().RequestT(procName, jsonData.ToString());
		yield return www;
		if(www.error != null)
		{
			preLoading.SetActive(false);
			OpenOkPanel(www.error);
			PlayerManager.GetInst().WebRequestNetError(www, procName);
		}else{
			ParseMatchResult(www.text);
		}
	}
	
	public void OnGoldBoxCheckOk()
	{
		// The first press plays the opening animation and hides the OK button until RewardGoldAni
		// shows it again. The second press resets the animations and closes the box.
		if(!isGoldBoxOpened)
		{
			// 상자 열기.
			isGoldBoxOpened = true;
			goldBoxOkBtn.SetActive(false);
			rewardAni.Play("pick_freegold_ani");
			SoundManager.GetSingleton().PlayShot("snd_gold_open");
			StartCoroutine(RewardGoldAni());
		}
		else{
			// 상자 닫기.
			isGoldBoxOpened = false;
			StartCoroutine(ResetRewardGoldAni());
		}
	}
	
	/// <summary>
	/// Rewinds the result tweens and the box animation so the next opening starts clean. It then
	/// waits for the end of the frame before hiding the box and moving the popup chain on.
	/// </summary>
	IEnumerator ResetRewardGoldAni()
	{
		goldResult.transform.GetChild(0).GetComponent<TweenAlpha>().PlayForward();
		goldResult.transform.GetChild(0).GetComponent<TweenAlpha>().ResetToBeginning();
		goldResult.GetComponent<TweenScale>().ResetToBeginning();
		goldResult.GetComponent<TweenPosition>().ResetToBeginning();
		rewardAni.Rewind("pick_freegold_ani");
		
		yield return new WaitForEndOfFrame();
		
		goldResult.SetActive(false);
		rewardGoldBox.SetActive(false);
		
		// 다음 단계 진행.
		NextPageStep();
	}
	
	/// <summary>
	/// Timing: 1.3 s for the box to open, the gold result appears, then 0.3 s later the pending
	/// gold is applied and the gold counter pops. The OK button returns 1 s after that, about 2.6 s
	/// in total.
	/// </summary>
	IEnumerator RewardGoldAni()
	{
		yield return new WaitForSeconds(1.3f);
		
		goldResult.transform.GetChild(0).GetComponent<TweenAlpha>().PlayForward();
		goldResult.GetComponent<TweenScale>().PlayForward();
		goldResult.GetComponent<TweenPosition>().PlayForward();
		goldResult.SetActive(true);
		
		yield return new WaitForSeconds(0.3f);
		
		userGold.transform.localScale = Vector3.one * 0.5f;
		iTween.ScaleTo(userGold.gameObject, iTween.Hash("scale", new Vector3(1f, 1f, 1f), "time", 0.7f, "easetype", iTween.EaseType.easeOutElastic));
		// The pending gold is applied here, after the player has seen the amount, and RefreshScene
		// then shows the new total.
		PlayerManager.GetInst().GoldAdderCalc();
		SoundManager.GetSingleton().PlayShot("snd_gold_get");
		RefreshScene();
		
		yield return new WaitForSeconds(1f);
		
		goldBoxOkBtn.SetActive(true);
	}
	
	public void ConnectionFail()
	{
		// With 3 attempts, the first failure leaves 2 and retries, and the second leaves 1 and
		// retries. The third failure leaves 0 and shows the error.
		loadRemainCnt--;
		if(loadRemainCnt > 0)
		{
			// 재접속 시도.
			SetNoticeText(LanguageManager.GetInst().GetText("SERVERCONNECTING"));
			StartCoroutine(MatchRequest());
		}
		else{
			preLoading.SetActive(false);
			OpenOkPanel("Connect Failed. - RoomServer");
		}
	}
	
	/// <summary>
	/// Leaves the room and stops the countdown so that Update no longer waits on it.
	/// </summary>
	public void FullRoomError()
	{
		OpenOkPanel(LanguageManager.GetInst().GetText("ROOM_FULL"));
		MatchServer.GetInst().ExitRoom();
		preLoading.SetActive(false);
		isWaiting = false;
	}
	
	/// <summary>
	/// Expects data.roomServer with host and port in the reply. The port text is parsed as an int,
	/// and when roomServer has no value the loading panel is closed with an error.
	/// </summary>
	void ParseMatchResult(string text)
	{
		print(text);
		
		JsonTextParser parser = new JsonTextParser();
		JsonObjectCollection jsonRpt = (JsonObjectCollection) parser.Parse(text);
		JsonObjectCollection jsonData = (JsonObjectCollection) jsonRpt["data"];
		if(jsonData["roomServer"].GetValue() != null)
		{
			JsonObjectCollection rs = (JsonObjectCollection) jsonData["roomServer"];
			string host = rs["host"].GetValue().ToString();
			int port = int.Parse(rs["port"].GetValue().ToString());
			// m_isPingTest is set before Connect. Connected or ConnectionFail then report back to
			// this scene.
			MatchServer.GetInst().m_isPingTest = true;
			MatchServer.GetInst().Connect(host, port);
			print(host + ":" + port);
		}
		else{
			preLoading.SetActive(false);
			OpenOkPanel("Connect Failed. - 룸서버 정보 없음");
		}
	}
	
	public void OpenOkPanel(string msg)
	{
		okDialog.SetActive(true);
		okDialog.transform.FindChild("Dialog").FindChild("body").GetComponent<UILabel>().text = msg;
	}
	
	public void OnOpenOkClick()
	{
		okDialog.SetActive(false);
	}
	
	/// <summary>
	/// Starts the waiting countdown in Update and defaults to multiplayer until the room master
	/// decides at zero.
	/// </summary>
	public void Connected()
	{
		SetNoticeText(LanguageManager.GetInst().GetText("SERVERCONNECTED"));
		isWaiting = true;
		PlayerManager.GetInst().IS_SINGLE_PLAY = false;
	}
	
	public void TimeRewardClick()
	{
		// 시간 보상 수령 가능.
		if(!canGetTimeReward) return;
		
		OpenLoadingPanel();
		
		StartCoroutine(RequestWebTimeReward());
	}
	
	/// <summary>
	/// A rank above 0 shows a medal sprite named from the rank, for example rank 2 gives
	/// "lobby_medal2". Time rewards pass rank 0, which hides the medal.
	/// </summary>
	void OpenGoldBox(int rank, int gold)
	{
		rewardGoldBox.SetActive(true);
		goldResult.transform.GetChild(0).GetComponent<UILabel>().text = gold.ToString();
		if(rank > 0)
		{
			rewardGoldBox.transform.FindChild("rankIcon").gameObject.SetActive(true);
			rewardGoldBox.transform.FindChild("rankIcon").GetComponent<UISprite>().spriteName = "lobby_medal"+rank;
		}
		else{
			rewardGoldBox.transform.FindChild("rankIcon").gameObject.SetActive(false);
		}
	}
	
	void OpenLoadingPanel()
	{
		preLoading.SetActive(true);
		SetNoticeText("Loading..");
	}
	
	public void ShowLeaderBoard()
	{
		// When not signed in, this signs in, reports both scores and calls itself from the last
		// report callback. By then the flag is set, so the second call opens the leaderboard UI. A
		// failed sign-in does nothing more.
		if(PlayerManager.GetInst().IS_GPGS_AUTHENTICATED)
		{
			Social.ShowLeaderboardUI();
		}
		else{
			Social.localUser.Authenticate((bool success)=>{
				print("GPGS Login(LeaderBoard) : " + success);
				if(success)
				{
					PlayerManager.GetInst().IS_GPGS_AUTHENTICATED = true;
					
					// 잠시후 다시 시도.
					long best = PlayerManager.GetInst().GetBestScore(); 
					Social.ReportScore( best, "YOUR_LEADERBOARD_BEST_SCORE_ID", (bool success2)=>{
						print("LeaderBoard1(LeaderBoard) : " + success2);
					});

					long surv = PlayerManager.GetInst().RepeatCount;
					Social.ReportScore( surv, "YOUR_LEADERBOARD_SURVIVAL_ID", (bool success3)=>{
						print("LeaderBoard2(LeaderBoard) : " + success3);
						ShowLeaderBoard();
					});
				}
			});
		}
	}
	
	public void ShowQuest()
	{
    if(PlayerManager.GetInst().IS_GPGS_AUTHENTICATED)
    {
			Social.ShowAchievementsUI();
		}
		else{
			// Same sign-in, report and retry flow as ShowLeaderBoard, except that it ends by
			// opening the achievements UI.
			Social.localUser.Authenticate((bool success)=>{
				print("GPGS Login(Quest) : " + success);
				if(success)
				{
					PlayerManager.GetInst().IS_GPGS_AUTHENTICATED = true;
					
					// 잠시후 다시 시도.
					long best = PlayerManager.GetInst().GetBestScore(); 
          Social.ReportScore( best, "YOUR_LEADERBOARD_BEST_SCORE_ID", (bool success2)=>{
            print("LeaderBoard1(Quest) : " + success2);
          });
          
          long surv = PlayerManager.GetInst().RepeatCount;
          Social.ReportScore( surv, "YOUR_LEADERBOARD_SURVIVAL_ID", (bool success3)=>{
            print("LeaderBoard2(Quest) : " + success3);
            ShowQuest();
          });
				}
			});
		}
	}
	
	public void ShowAds()
	{
		// 광고보기 로그
		UnityAnalytics.CustomEvent("AdShowStart", new Dictionary<string, object>
		{
			{"gold", PlayerManager.GetInst().GetGold()}
		});

		// Gold is granted only when the video reports Finished, and then only through the server
		// request. A skipped or failed video gives nothing.
		if (Advertisement.isReady())
		{
			// pause를 false로 하면, 광고의 상태에 상관 없이 resultCallback을 넣을 수 있으나
			// 보상량이나 그런것들은 조작이 가능하다. -> 서버에서 보상수락을 보내줄 것임.
			Advertisement.Show("rewardedVideoZone", new ShowOptions { pause = true, resultCallback =  (x) => {
					
					if (x == ShowResult.Finished)
					{
						OpenLoadingPanel();

						StartCoroutine(RequestWebAdReward());
					}
					
				} });
		}
		else{
			OpenOkPanel("광고가 준비되지 않았습니다.");
		}
	}
	
	/// <summary>
	/// Claims the timed gold reward. On success it restarts the wait from now, raises the reward
	/// count used by SecondsUpdate and opens the gold box.
	/// </summary>
	IEnumerator RequestWebTimeReward()
	{
		// 시간보상 받기.

		int rewardedGold = 0;
		
		JsonObjectCollection jsonData = new JsonObjectCollection();
		
		string procName = "lobby/getTimeReward";
		WWW www = WServer.GetInst().RequestT(procName, jsonData.ToString());
		yield return www;
		if(www.error != null)
		{
			preLoading.SetActive(false);
			OpenOkPanel(www.error);
			PlayerManager.GetInst().WebRequestNetError(www, procName);
		}
		else{
			bool success = PlayerManager.GetInst().ParseTimeRewardData(www.text, out rewardedGold);
			if(success)
			{
				// 로딩창 제거.
				preLoading.SetActive(false);

				// 시간보상 시작시간 저장.
				int lastTime = PlayerManager.GetInst().GetLastTimeRewardTime();
				PlayerManager.GetInst().SetLastTimeRewardTime(SubUtil.GetServerTime());

				// 시간보상 횟수 저장.
				PlayerManager.GetInst().SetTimeRewardCnt(PlayerManager.GetInst().GetTimeRewardCnt() + 1);

				// 단계 초기화.
				page = 0;

				// 보상 팝업 활성.
				OpenGoldBox(0, rewardedGold);

				int deltaMinute = (SubUtil.GetServerTime() - lastTime) / 60;

				// 시간보상 완료 로그
				UnityAnalytics.CustomEvent("TimeReward", new Dictionary<string, object>
				{
					{"deltaTime", deltaMinute},
					{"rewardCnt", PlayerManager.GetInst().GetTimeRewardCnt()},
					{"rewardGold", rewardedGold}
				});

				// 각종 갱신.
				SecondsUpdate();
			}
			else{
				print("TimeRewardFail");
				// 로딩창 제거.
				preLoading.SetActive(false);
				OpenOkPanel("시간보상 요청에 실패했습니다.");
				PlayerManager.GetInst().WebRequestError(www, procName);
			}
		}

	}
	
	/// <summary>
	/// Claims the ad reward. On success it stamps the ad time, plays the floating gold animation
	/// and resumes the popup chain.
	/// </summary>
	IEnumerator RequestWebAdReward()
	{
		JsonObjectCollection jsonData = new JsonObjectCollection();
		
		string procName = "lobby/getAdReward";
		WWW www = WServer.GetInst().RequestT(procName, jsonData.ToString());
		yield return www;
		if(www.error != null)
		{
			preLoading.SetActive(false);
			OpenOkPanel(www.error);
			PlayerManager.GetInst().WebRequestNetError(www, procName);
		}
		else{
			bool success = PlayerManager.GetInst().ParseAdRewardData(www.text);
			if(success)
			{
				// 로딩창 제거.
				preLoading.SetActive(false);
				PlayerManager.GetInst().SetLastAdRewardTime(SubUtil.GetServerTime());
				SecondsUpdate();

				PlayAdRewardAni();

				// 단계 초기화.
				page = 1;
				
				// 다음 단계 진행.
				NextPageStep();

				SoundManager.GetSingleton().PlayShot("snd_gold_get");
				
				// 광고보기 완료 로그
				UnityAnalytics.CustomEvent("AdShowEnd", new Dictionary<string, object>
				{
					{"gold", PlayerManager.GetInst().GetGold()}
				});
			}
			else{
				print("AdRewardFail");
				// 로딩창 제거.
				preLoading.SetActive(false);
				OpenOkPanel("광고 보상 요청에 실패했습니다.");
				PlayerManager.GetInst().WebRequestError(www, procName);
			}
		}

	}
	
	/// <summary>
	/// Shows "+N" for the pending gold, restarts both tweens from the beginning and applies the
	/// gold. Nothing happens when no gold is pending.
	/// </summary>
	void PlayAdRewardAni()
	{
		if(PlayerManager.GetInst().GetGoldAdder() > 0)
		{
			flyScore.GetComponent<UILabel>().text = "+" + PlayerManager.GetInst().GetGoldAdder();
			flyScore.SetActive (true);
			
			// 플레이.
			flyScore.GetComponent<TweenAlpha>().ResetToBeginning();
			flyScore.GetComponent<TweenPosition>().ResetToBeginning();
			flyScore.GetComponent<TweenAlpha>().PlayForward();
			flyScore.GetComponent<TweenPosition>().PlayForward();
			
			PlayerManager.GetInst().GoldAdderCalc();
			RefreshScene();
		}
	}

	#region 옵션
	public void OnOpenOption()
	{
		// Mute 셋팅 갱신.
		optMuteSound.startsActive = (PlayerPrefs.GetInt("muteSound") == 1 ? true : false);
		optMuteBgm.startsActive = (PlayerPrefs.GetInt("muteBgm") == 1 ? true : false);

		// The options dialog always opens on its main panel, with the language panel hidden.
		optDialog.transform.FindChild("Dialog").FindChild("Panel1").gameObject.SetActive(true);
		optDialog.transform.FindChild("Dialog").FindChild("Panel2").gameObject.SetActive(false);
		
		// 회원 아이디 갱신.
		optDialog.transform.FindChild("Dialog").FindChild("Panel1").FindChild("channelId").GetComponent<UILabel>().text = "CSID:" + PlayerManager.GetInst().channelRefId;
		
		optDialog.SetActive(true);
	}
	
	public void OnCloseOption()
	{
		// When the language panel is open, closing goes back to the main options panel instead of
		// closing the dialog.
		if(optDialog.transform.FindChild("Dialog").FindChild("Panel2").gameObject.activeSelf)
		{
			OnOpenOption();
		}
		else{
			optDialog.SetActive(false);
		}
	}
	
	/// <summary>
	/// Removes the head of the unlock list and shows the next one. After the last one, that
	/// character is mounted. For example, with the list [5, 8] the first OK shows 8 and the second
	/// mounts 8.
	/// </summary>
	public void OnCharUnlockOk()
	{
		// 팝업 제거.
		int id = PlayerManager.GetInst().questCharacterList[0];
		PlayerManager.GetInst().questCharacterList.RemoveAt(0);
		
		// 팝업 다시 오픈.
		if(PlayerManager.GetInst().questCharacterList.Count > 0)
		{
			OpenCharUnlock(PlayerManager.GetInst().questCharacterList[0]);
		}
		else{
			// 다음 페이지.
			unlockBox.SetActive(false);
			
			// 캐릭터 장착 갱신.
			OpenLoadingPanel();
			StartCoroutine(RequestWebCharMount(id));
		}
	}
	
	void OpenReviewBox()
	{
		rwHint.SetActive(true);
	}
	
	public void OnReviewBoxOk()
	{
		rwHint.SetActive(false);
		
		Application.OpenURL(LanguageManager.GetInst().GetMarketLink());
		// Both review outcomes set reviewStep away from 1, so page 3 of the chain skips the review
		// request from then on.
		PlayerPrefs.SetInt("reviewStep", 2);
		NextPageStep();
	}
	
	public void OnCloseReviewBox()
	{
		rwHint.SetActive(false);
		PlayerPrefs.SetInt("reviewStep", 3);
		NextPageStep();
	}
	
	/// <summary>
	/// Equips the character on the server. On success it switches the local current character,
	/// redraws the lobby character and moves on to page 3.
	/// </summary>
	IEnumerator RequestWebCharMount(int id)
	{
		JsonObjectCollection jsonData = new JsonObjectCollection();
		jsonData.Add(new JsonNumericValue("csvId", id));
		string procName = "character/mount";
		WWW www = WServer.GetInst().RequestT(procName, jsonData.ToString());
		yield return www;
		if(www.error != null)
		{
			preLoading.SetActive(false);
			OpenOkPanel(www.error);
			PlayerManager.GetInst().WebRequestNetError(www, procName);
		}
		else{
			bool success = PlayerManager.GetInst().ParseCharMountData(www.text);
			if(success)
			{
				// 로딩창 제거.
				preLoading.SetActive(false);
				
				// 장착 캐릭 갱신.
				PlayerManager.GetInst().SetCurCharacter(id);
				RefreshCurCharObj();
				
				NextPageStep();
			}
			else{
				print("CharMountFail");
				// 로딩창 제거.
				preLoading.SetActive(false);
				OpenOkPanel("캐릭터 장착에 실패했습니다.");
				PlayerManager.GetInst().WebRequestError(www, procName);
			}
		}
	}
	
	void OpenCharUnlock(int id)
	{
		curRenderedChar.SetActive(false);
		unlockBox.SetActive(true);
		GameObject resultObj = unlockBox.transform.FindChild("result").gameObject;
		
		// The result node holds three fixed children, and the fourth is the clone from the last
		// popup. DestroyImmediate removes it at once so it is gone before the new clone is added.
		if(resultObj.transform.childCount == 4)
		{
			DestroyImmediate( resultObj.transform.GetChild(3).gameObject );
		}
		
		Character cInfo = CharManager.GetInst().GetCharInfo(id);
		resultObj.transform.FindChild("title").GetComponent<UILabel>().text = cInfo.GetShowName();
		resultObj.transform.FindChild("explain").GetComponent<UILabel>().text = cInfo.GetExplain();
		resultObj.transform.FindChild("newBadge").gameObject.SetActive(true);
		
		GameObject preObj = CharManager.GetInst().GetCharObj(cInfo.GetName()) as GameObject;
		
		GameObject uiChar = Instantiate( preObj.transform.FindChild(cInfo.GetName()).gameObject) as GameObject;
		uiChar.name = "charInfo";
		uiChar.transform.parent = resultObj.transform;
		// The clone is mirrored and scaled by 120. Auto play is turned off and the walk animation
		// named after the character is played.
		uiChar.transform.localScale = new Vector3(-1,1,1)*120f;
		uiChar.transform.localPosition  = new Vector3(0, -114f, 0);
		uiChar.GetComponent<SmoothMoves.BoneAnimation>().playAutomatically = false;
		uiChar.GetComponent<SmoothMoves.BoneAnimation>().Play( cInfo.GetName() + "_walk");

		// 소리
		SoundManager.GetSingleton().PlayShot("snd_gacha_result");
	}
	
	void OpenExitPanel()
	{
		exitDialog.SetActive(true);
	}

	public void GoTutorial()
	{
		// 튜토리얼.
		Tutorial.GetInst().StartTutorial();
	}
	
	public void OnExitOk()
	{
		Application.Quit();
	}
	
	public void OnExitCancel()
	{
		exitDialog.SetActive(false);
	}
	
	public void OnOptionMuteBgm(UIToggle toggle)
	{
		bool muteBgm = toggle.value;
		// Unmuting plays the lobby music again, while muting only stops it. The setting is also
		// saved for Start.
		if(muteBgm)
		{
			PlayerPrefs.SetInt("muteBgm", 1);
			SoundManager.GetSingleton().Stop("bgm_outgame");
		}
		else{
			PlayerPrefs.SetInt("muteBgm", 0);
			SoundManager.GetSingleton().Play("bgm_outgame");
		}
	}
	
	public void OnOptionMuteSound(UIToggle toggle)
	{
		bool muteSound = toggle.value;
		if(muteSound)
		{
			PlayerPrefs.SetInt("muteSound", 1);
		}
		else{
			PlayerPrefs.SetInt("muteSound", 0);
		}
	}
    
  public bool OpenAdRevivalCondition()
  {
  	// The offer comes up only after a run that ended with zero repeat count and some revivals
  	// recorded. revivalCnt is cleared in both outcomes, so each loss gets one roll at most.
  	if(PlayerManager.GetInst().RepeatCount == 0 && PlayerManager.GetInst().revivalCnt > 0)
    {
      int defaultRevivalProb = 20;
      int upRevivalProb = 20;
      
      int prob = PlayerPrefs.GetInt("adRevivalProb", defaultRevivalProb);
      // rn is an integer from 1 to 99. The chance starts at 20 and each miss adds 20 (20, 40, 60,
      // 80, 100). At 100 the roll always succeeds, and any hit resets it to 20. For example, a
      // saved chance of 40 and a roll of 37 open the panel.
      int rn = Random.Range(1,100);
			int revivalCnt = PlayerManager.GetInst().revivalCnt;
			PlayerManager.GetInst().revivalCnt = 0;
      
      if(rn <= prob)
      {
        PlayerPrefs.SetInt("adRevivalProb", defaultRevivalProb);
        
        OpenAdRevivalPanel(revivalCnt);
        
        return true;
      }
      else{
        PlayerPrefs.SetInt("adRevivalProb", prob + upRevivalProb);
      }
    }
    
    return false;
  }
  
  public void OpenAdRevivalPanel(int revivalCnt)
  {
    retireDialog.SetActive(true);
    retireDialog.transform.FindChild("Dialog").FindChild("Label").GetComponent<UILabel>().text 
    	= LanguageManager.GetInst().GetText("AD_REVIVAL", revivalCnt.ToString());
    
    SoundManager.GetSingleton().PlayShot("snd_rebirth");
  }
  
  public void CloseAdRevivalPanel()
  {
    retireDialog.SetActive(false);
  }
  
  /// <summary>
  /// Act 1 pays with gold. The cost is checked locally first and deducted locally only after the
  /// server accepts.
  /// </summary>
  public void OnRevivalByGold()
  {
  	if(PlayerManager.GetInst().GetGold() < ConstManager.GetInst().GetConstValue("RESTORE_REPEAT_VICTORY_CNT_GOLD"))
  	{
  		OpenOkPanel(LanguageManager.GetInst().GetText("LACK_GOLD"));
  	}
  	else{
  		retireDialog.SetActive(false);
		OpenLoadingPanel();
		StartCoroutine(RequestWebRevival(1));
  	}
  }
  
  public void AdRevivalShowAd()
  {
    retireDialog.SetActive(false);
    
    if(Advertisement.isReady())
    {
			// pause를 false로 하면, 광고의 상태에 상관 없이 resultCallback을 넣을 수 있으나
			// 보상량이나 그런것들은 조작이 가능하다. -> 서버에서 보상수락을 보내줄 것임.
			Advertisement.Show("rewardedVideoZone", new ShowOptions { pause = true, resultCallback =  (x) => {
					
					if (x == ShowResult.Finished)
					{
						OpenLoadingPanel();
						// Act 2 is the ad path. The server request is sent only when the video
						// reports Finished.
						StartCoroutine(RequestWebRevival(2));
					}
					
				} });
		}
		else{
			OpenOkPanel("광고가 준비되지 않았습니다.");
		}
  }
  
  IEnumerator RequestWebRevival(int act)
  {
    JsonObjectCollection jsonData = new JsonObjectCollection();
    jsonData.Add(new JsonNumericValue("act", act));
    
    string procName = "room/restoreRepeatVictoryCnt";
    WWW www = WServer.GetInst().RequestT(procName, jsonData.ToString());
    yield return www;
    if(www.error != null)
    {
      preLoading.SetActive(false);
      OpenOkPanel(www.error);
      PlayerManager.GetInst().WebRequestNetError(www, procName);
    }
    else{
      bool success = PlayerManager.GetInst().ParseRevivalData(www.text);
      if(success)
      {
        preLoading.SetActive(false);
  		// Only act 1 charges gold locally. Act 2 relies on the finished ad.
  		if(act == 1)
  		{
  			PlayerManager.GetInst().OffsetGold(-ConstManager.GetInst().GetConstValue("RESTORE_REPEAT_VICTORY_CNT_GOLD"));
  		}
        RefreshScene();
      }
      else{
        print("RevivalFail");

        preLoading.SetActive(false);
        OpenOkPanel("생존일수 연장에 실패했습니다.");
            
        PlayerManager.GetInst().WebRequestError(www, procName);
      }
    }
  }
  
	public void OnOptionOpenLanguage()
	{
		optDialog.transform.FindChild("Dialog").FindChild("Panel1").gameObject.SetActive(false);
		optDialog.transform.FindChild("Dialog").FindChild("Panel2").gameObject.SetActive(true);
	}
	
	public void OnOptionChangeLanguage(GameObject sResult)
	{
		OpenLoadingPanel();
		
		// The clicked option's object name is used as the language name. Reloading the lobby makes
		// every label and the logo pick it up.
		LanguageManager.GetInst().SetBaseLanguage(sResult.name);
		AutoFade.LoadLevel("SLobby", 0.3f, 0.3f, Color.black);
	}
	
	public void OnOptionCloseStatistics()
	{
		statisticsPanel.SetActive(false);
		OnOpenOption();
	}
	
	public void OnCommunityOpen()
	{
		Application.OpenURL("https://www.facebook.com/SampleStudioPage");
	}
	
	public void OnCreditOpen()
	{
		OnCloseOption();
		creditPanel.SetActive(true);
	}
	
	public void OnCloseCredits()
	{
		creditPanel.SetActive(false);
		OnOpenOption();
	}
	
	public void OnChangeNick()
	{
		nickDialog.SetActive(true);
		// The login button is shown for the free first naming and the pay button for a paid
		// rename.
		nickDialog.transform.FindChild("inputBg").FindChild("loginBtn").gameObject.SetActive(!PlayerManager.GetInst().IsNaming());
		nickDialog.transform.FindChild("inputBg").FindChild("payBtn").gameObject.SetActive(PlayerManager.GetInst().IsNaming());
	}
	
	public void OnNickInputed()
	{
		// Cuts characters from the end until the rendered nickname is at most 124 units wide.
		while(nickInput.label.width > 124)
		{
			nickInput.value = nickInput.value.Substring(0, nickInput.value.Length-1);
		}
	}
	
	public void OnOptionOpenStatistics()
	{
		OnCloseOption();
		
		statisticsPanel.SetActive(true);
		
		// 통계 갱신.
		Transform grid = statisticsPanel.transform.FindChild("Grid");
		int open = 0;
		int openCnt = 0;
		int locked = 0;
		int lockedCnt = 0;
		foreach(KeyValuePair<int, Character> chr in CharManager.GetInst().GetCharMap())
		{
			// A character counts as open when it has both store prices above zero, and as hidden
			// otherwise. Each label shows owned over total for its group. For example, 7 priced
			// characters of which 3 are owned gives "3/7".
			if(chr.Value.GetPriceByApple() > 0 && chr.Value.GetPriceByGoogle() > 0)
			{
				openCnt++;
			}
			else{
				lockedCnt++;
			}
		}
		foreach(CharacterOwn own in PlayerManager.GetInst().GetCharacterList())
		{
			if(own.GetChar().GetPriceByApple() > 0 && own.GetChar().GetPriceByGoogle() > 0)
			{
				open++;
			}
			else{
				locked++;
			}
		}
		// 갱신.
		grid.FindChild("bestWinCnt").GetChild(0).GetComponent<UILabel>().text = PlayerManager.GetInst().BestRepeatCount.ToString();
		grid.FindChild("bestScore").GetChild(0).GetComponent<UILabel>().text = PlayerManager.GetInst().GetBestScore().ToString();
		grid.FindChild("totalScore").GetChild(0).GetComponent<UILabel>().text = PlayerManager.GetInst().GetTotalScore().ToString();
		grid.FindChild("charCnt").GetChild(0).GetComponent<UILabel>().text = open + "/" + openCnt;
		grid.FindChild("hiddenCharCnt").GetChild(0).GetComponent<UILabel>().text = locked + "/" + lockedCnt;
		grid.FindChild("killCnt").GetChild(0).GetComponent<UILabel>().text = PlayerManager.GetInst().GetKillCount().ToString();
	}
	#endregion
	
	void RefreshScene()
	{
		GameObject charPanel = GameObject.Find("/UI Root/Panel1/CharpickBtn");
		
		GameObject.Find("/UI Root/Panel1/survivalBoard/survivalCnt").GetComponent<UILabel>().text = PlayerManager.GetInst().RepeatCount.ToString();
		GameObject.Find("/UI Root/Panel1/nickname").GetComponent<UILabel>().text = PlayerManager.GetInst().GetShowName();

		// Japanese and English use their own logo sprite suffix. Any other language uses the base
		// logo.
		string country = string.Empty;
		if(LanguageManager.GetInst().GetBaseLanguage() == "Japanese")
		{
			country += "_JP";
		}
		else if(LanguageManager.GetInst().GetBaseLanguage() == "English")
		{
			country += "_US";
		}

		GameObject.Find("/UI Root/Panel1/title").GetComponent<UISprite>().spriteName = "lobby_logo" + country;
		GameObject.Find("/UI Root/Panel1/title").GetComponent<UISprite>().MakePixelPerfect();
		
		// 캐릭터 픽버튼.
		int gachaGold = ConstManager.GetInst().GetConstValue("CHARACTER_GACHA_GOLD");
		// With enough gold the pick button shows the cost. Otherwise it shows the disabled sprite
		// and the shortfall, for example a cost of 500 with 320 gold shows 180.
		if(PlayerManager.GetInst().GetGold() >= gachaGold)
		{
			charPanel.transform.GetChild(0).GetComponent<UISprite>().spriteName = "lobby_pick_btn";
			charPanel.transform.GetChild(0).GetChild(0).GetComponent<UILabel>().text = LanguageManager.GetInst().GetText("CHAR_PICK", gachaGold.ToString());
		}
		else{
			charPanel.transform.GetChild(0).GetComponent<UISprite>().spriteName = "lobby_pick_btnd";
			charPanel.transform.GetChild(0).GetChild(0).GetComponent<UILabel>().text = LanguageManager.GetInst().GetText("CHAR_PICK_LESS", (gachaGold - PlayerManager.GetInst().GetGold()).ToString());
		}
		
		// The button's normal sprite is copied from the chosen sprite so the button keeps the
		// right look after hover and press.
		charPanel.GetComponent<UIButton>().normalSprite = charPanel.transform.GetChild(0).GetComponent<UISprite>().spriteName;
		
		userGold.text = PlayerManager.GetInst().GetGold().ToString();
	}
}
