/*
 * Drives a scripted single-player tutorial match through a lazily created singleton. StartTutorial
 * builds the match and start messages locally and passes them to MatchServer, adding an AI
 * opponent in between. OpenGameScene then stores the scene, the player unit and the AI unit, and
 * runs step 0. Each case in StepProcess shows or hides UI, toggles locks and sets nextStep.
 * Progress comes from NextStepTouch, which is called by touches, by game events such as
 * CheckPointIn, EatSp or TagEvent when curStep matches, or by the countdown in UpdateTimers.
 * UpdateTimers also forwards the latest moving data as a sync message on 0.1 second ticks while
 * _bMoveLock is false.
 */
using UnityEngine;  
using System.Collections;  
using System.Collections.Generic;  
using System.Net.Json;  
using Algorithms;  
  
class Tutorial  
{  
	/// <summary>
	/// True from StartTutorial until Clear; IsEnable reports it.
	/// </summary>
	bool bActiveTutorial;  
  
	/// <summary>
	/// Set by RecvMovingData and cleared once SendSingleMovingData has forwarded RecvedData, so
	/// each received payload is sent at most once.
	/// </summary>
	bool IsEnQueueData;  
	/// <summary>
	/// Time of the last 0.1 second tick in UpdateTimers. It is advanced in 0.1 steps, so it stays
	/// on a fixed grid instead of jumping to Time.time.
	/// </summary>
	float elapsedTime;  
  
	/// <summary>
	/// While true, UpdateTimers stops forwarding moving data. This lock is separate from the unit's
	/// own SetMovingLock, and steps usually set both.
	/// </summary>
	bool _bMoveLock;  
	/// <summary>
	/// Seconds left before delayedMoveLock is copied into _bMoveLock; zero means no change is
	/// pending.
	/// </summary>
	float _delayTime;  
	bool delayedMoveLock;  
	/// <summary>
	/// Set by ExceptionMsg so that the next NextStepTouch only dismisses the warning and unlocks
	/// movement instead of advancing.
	/// </summary>
	bool _bIgnoreLocked;  
	/// <summary>
	/// Last non-zero checkpoint entered. CheckPointIn ignores further checkpoints until an id of 0
	/// resets it.
	/// </summary>
	int _prevCheckPointID;  
  
	/// <summary>
	/// curStep is the step StepProcess last ran, and nextStep is the step the next NextStepTouch
	/// will run. Step values are the case labels in StepProcess and are not consecutive.
	/// </summary>
	int curStep;  
	int nextStep;  
  
	/// <summary>
	/// SP pickups by the player since StartTutorial; it is never reset between steps.
	/// </summary>
	int keepStepSpCount;  
	  
	/// <summary>
	/// Seconds until UpdateTimers calls NextStepTouch by itself; zero means no automatic advance is
	/// pending.
	/// </summary>
	float delayToNextStep;  
	  
	JsonObjectCollection RecvedData;  
	  
	game_sceneMaker _gameScene;  
	game_tutorialMaker _tutorialScene;  
	  
	Unit myUnit;  
	User _AIUser;  
	ComUnit AIUnit;  
	/// <summary>
	/// Transparent buff put on the AI at step 300 and ended at step 350 by zeroing its duration, so
	/// step 350 needs it to be set.
	/// </summary>
	Buff _pushedBuff;  
	  
	private static Tutorial m_inst = null;  
	  
	/// <summary>
	/// Box hidden by OpenItemBoxFirst at step 460. Step 480 dereferences it, so it must have been
	/// set by then.
	/// </summary>
	ItemBox_obj _itemBox;  
	  
	/// <summary>
	/// Warning text shown by ExceptionMsg. The unlocking steps refresh it so it matches the task
	/// the player is currently on.
	/// </summary>
	string _exceptionMsg;  
	  
	/// <summary>
	/// Creates the instance on the first call; every caller shares it and the step state held in
	/// its fields.
	/// </summary>
	static public Tutorial GetInst()  
	{  
		if (m_inst == null)  
		{  
			m_inst = new Tutorial();  
		}  
		return m_inst;  
	}  
	  
	public bool IsEnable()  
	{return bActiveTutorial;  }  
  
	/// <summary>
	/// The order matters here. The match response adds the player, then AddAIComUser adds the
	/// opponent, and OpenGameScene later reads _AIUser.unit.
	/// </summary>
	public void StartTutorial()  
	{  
		// Resets the checkpoint latch and the SP count so a repeated tutorial starts clean;
		// curStep itself is reset later, in OpenGameScene.
		bActiveTutorial = true;  
		_prevCheckPointID = 0;  
		keepStepSpCount = 0;  
		  
		// Match response assembled locally from the player's id, shown name and country code. The
		// same id fills masterUserId, and the player gets a fixed level 1 character with an empty
		// equipment list.
		string s = "{\"api\":\"res:match\",\"ref\":{\"data\":{\"users\":[{\"srl\":\"" + PlayerManager.GetInst().GetId()   
			+ "\",\"brief\":{\"_id\":\"" + PlayerManager.GetInst().GetShowName() + "\",\"_level\":1, \"charInfo\":{\"charId\":100,\"level\":1}" +  
			",\"country\":\"" + PlayerManager.GetInst().countryCode + "\",\"equipList\":[]" +   
			"},\"isReady\":false}],\"masterUserId\":\"" + PlayerManager.GetInst().GetId() + "\"}}}";  
		  
		MatchServer.GetInst().MsgProcess(s);  
		AddAIComUser();  
		GameStart();  
	}  
	public void GameStart()  
	{  
		// Start event for the tutorial map, keyed by the player's id and passed to the same
		// MsgProcess entry point as the match response.
		string s = "{\"api\":\"evt:start\",\"ref\":{\"" + PlayerManager.GetInst().GetId() + "\":{\"share\":{\"itemCsvIds\":[],\"master\":{\"mapName\":\"tuto_map\",\"userSequence\":[3],\"seed\":7605621}}}}}";  
		MatchServer.GetInst().MsgProcess(s);  
	}  
  
	public void OpenGameScene(game_sceneMaker gameScene, Unit _myUnit)  
	{  
		_gameScene = gameScene;  
		myUnit = _myUnit;  
		// Requires AddAIComUser to have run. The AI's own thinking is switched off so that only
		// the MoveTo calls in StepProcess move it.
		AIUnit = _AIUser.unit as ComUnit;  
		AIUnit.isAIThink = false;  
		// Looks up the tutorial scene maker by object name, so an object with that name must exist
		// in the loaded scene.
		_tutorialScene = GameObject.Find("TutorialSceneMaker").GetComponent<game_tutorialMaker>();  
		  
		curStep = 0;  
		StepProcess();  
	}  
  
	public void NextStepTouch()  
	{  
		// _bIgnoreLocked is true only after ExceptionMsg. In that case a touch clears the warning,
		// unlocks the player and resets the flag. The step is left unchanged, so the player
		// retries the current task.
		if (!_bIgnoreLocked)  
		{  
			curStep = nextStep;  
			StepProcess();  
		}  
		else  
		{  
			HideNotice();  
			myUnit.SetMovingLock(false);  
			 _bMoveLock = false;  
  
			SetVisibleTouchIcon(false);  
  
			_bIgnoreLocked = false;  
		}  
	}  
  
	public void Notice(string text)  
	{  
		// Notice sets the GUI camera depth to 0 and HideNotice sets it back to 3, so the two
		// values must be changed together.
		GameObject.Find("GUI Camera").GetComponent<Camera>().depth = 0f;  
		_gameScene._tutorialNoticeUI.transform.FindChild("noticeBg").gameObject.SetActive(true);  
		_gameScene._tutorialNoticeUI.transform.FindChild("noticeBg/Label").GetComponent<UILabel>().text = text;  
	}  
  
	void SetJoysticGuiderVisible(bool bVisible)  
	{  
		_gameScene._tutorialNoticeUI.transform.FindChild("joysticGuider").gameObject.SetActive(bVisible);  
	}  
  
	void SetItemGuiderVisible(bool bVisible)  
	{  
		_gameScene._tutorialNoticeUI.transform.FindChild("itemGuider").gameObject.SetActive(bVisible);  
	}  
  
	void SetSkillGuiderVisible(bool bVisible)  
	{  
		_gameScene._tutorialNoticeUI.transform.FindChild("skillGuider").gameObject.SetActive(bVisible);  
	}  
  
	void HideNotice()  
	{  
		GameObject.Find("GUI Camera").GetComponent<Camera>().depth = 3f;  
		_gameScene._tutorialNoticeUI.transform.FindChild("noticeBg").gameObject.SetActive(false);  
	}  
  
	public void SetVisibleTouchIcon(bool visible)  
	{  
		_gameScene._tutorialNoticeUI.transform.FindChild("touchIcon").gameObject.SetActive(visible);  
	}  
  
	/// <summary>
	/// The step advances when UpdateTimers counts this down to zero. A later call replaces any
	/// pending delay rather than adding to it.
	/// </summary>
	void NextStepDelay(float delaySec)  
	{  
		delayToNextStep = delaySec;  
	}  
  
	/// <summary>
	/// Locks the player, shows the touch icon and the stored warning, and arms _bIgnoreLocked so
	/// that the following touch only undoes this and keeps curStep.
	/// </summary>
	void ExceptionMsg()  
	{  
		myUnit.SetMovingLock(true);  
		 _bMoveLock = true;  
		  
		SetVisibleTouchIcon(true); 
  
		_bIgnoreLocked = true;  
		Notice(_exceptionMsg);  
	}  
  
	public void CheckPointIn(Unit myUnit, int checkPointID)  
	{  
		// Only the player's unit counts; checkpoint entries by the AI are ignored.
		if (myUnit != this.myUnit)  
			return;  
  
		// Id 0 re-arms the latch. A non-zero id is handled only once until the unit reaches an
		// id-0 area again, so staying inside a checkpoint does not trigger it again.
		if (checkPointID == 0)  
		{_prevCheckPointID = 0;  
			return;  
		}  
		  
		if (_prevCheckPointID != 0)  
			return;  
  
		_prevCheckPointID = checkPointID;  
  
		// Checkpoint 1 only reacts at step 120 and is latched without effect at any other step.
		// Ids without a branch here, such as 5, only set the latch.
		if (checkPointID == 1)  
		{  
			if (curStep == 120)  
			{  
				NextStepTouch();  
			}  
		}  
		else if (checkPointID == 2)  
		{  
			if (curStep == 180)  
			{  
				NextStepTouch();  
			}  
			else if (curStep < 180)  
			{  
				MoveBack(myUnit, 7);  
				ExceptionMsg();  
			}  
			else if (curStep > 180)  
			{  
				MoveBack(myUnit, 3);  
				ExceptionMsg();  
			}  
		}  
		else if (checkPointID == 3)  
		{  
			if (curStep == 230)  
			{  
				NextStepTouch();  
			}  
			else if (curStep < 230)  
			{  
				MoveBack(myUnit, 1);  
				ExceptionMsg();  
			}  
			else if (curStep > 230)  
			{  
				MoveBack(myUnit, 9);  
				ExceptionMsg();  
			}  
		}  
		else if (checkPointID == 4)  
		{  
			if (curStep == 300)  
			{  
				NextStepTouch();  
			}  
			else if (curStep < 300)  
			{  
				MoveBack(myUnit, 1);  
				ExceptionMsg();  
			}  
			else if (curStep > 300)  
			{  
				MoveBack(myUnit, 9);  
				ExceptionMsg();  
			}  
		}  
		  
		else if (checkPointID == 6)  
		{  
			if (curStep == 440)  
			{  
				NextStepTouch();  
			}  
			else if (curStep < 440)  
			{  
				MoveBack(myUnit, 1);  
				ExceptionMsg();  
			}  
			else if (curStep > 440)  
			{  
				MoveBack(myUnit, 9);  
				ExceptionMsg();  
			}  
		}  
		  
		else if (checkPointID == 7)  
		{  
			if (curStep == 500)  
			{  
				NextStepTouch();  
			}  
			else if (curStep < 500)  
			{  
				MoveBack(myUnit, 7);  
				ExceptionMsg();  
			}  
			else if (curStep > 500)  
			{  
				MoveBack(myUnit, 3);  
				ExceptionMsg();  
			}  
		}  
	}  
	  
	public void NetAttacked(Unit attacker, Unit attacked)  
	{  
		// A hit on the AI at step 380 jumps straight to step 400, overriding the nextStep of 390
		// that step 380 set.
		if (myUnit == attacker && AIUnit == attacked && curStep == 380)  
		{  
			nextStep = 400;  
			NextStepTouch();  
		}  
	}  
  
	public void ItemUse(Unit user, Buff _buff)  
	{  
		// Using an item at step 380 schedules a one second automatic advance to 390. Step 390
		// hands out another item and returns to 380, so the player retries until NetAttacked
		// fires.
		if (myUnit == user && curStep == 380)  
		{  
			NextStepDelay(1f);  
		}  
	}  
	  
	public void EatItemBox(Unit unit)  
	{  
		// The buff type is chosen from the current step; any step not listed gets HPPlus_S.
		Buff.BuffType buffType = Buff.BuffType.HPPlus_S;  
		if (curStep == 200)  
		{  
			buffType = Buff.BuffType.HPPlus_S;  
		}  
		else if (curStep == 250)  
		{  
			buffType = Buff.BuffType.SightDecreaseAll_S;  
		}  
		else if (curStep == 320)  
		{  
			buffType = Buff.BuffType.NetAttack;  
		}  
		else if (curStep == 480)  
		{  
			buffType = Buff.BuffType.HPMinusAll_M;  
		}  
		// Overlapping buffs go through EatItem and the others through AddBuff. NextStepTouch runs
		// afterwards at whatever step is current, not only at the listed ones.
		Buff _buff = new Buff(unit, buffType);  
		if (_buff.m_canOverlap)  
		{  
			unit.EatItem(_buff);  
		}  
		else  
		{  
			unit.AddBuff(_buff);  
		}  
		NextStepTouch();  
	}  
	  
	public void EatSp(Unit unit)  
	{  
		if (unit == myUnit)  
		{  
			// Every pickup by the player is counted, but only step 160 turns the count into
			// progress. Pickups made before step 160 also count toward the six.
			keepStepSpCount++;  
			if (keepStepSpCount >= 6 && curStep == 160)  
			{  
				NextStepTouch();  
			}  
		}  
	}  
  
	public void StepProcess()  
	{  
		switch(curStep)  
		{  
		// Steps that hide the notice and unlock movement mostly store _exceptionMsg and wait for a
		// game event rather than a touch.
		case 0:  
			_gameScene.popupGuideR.gameObject.SetActive(false);  
			_gameScene._tutorialNoticeUI.SetActive(true);  
			Notice(LanguageManager.GetInst().GetText("TUTORIALTEXT_" + curStep));  
			myUnit.SetMovingLock(true);  
			 _bMoveLock = true;  
			nextStep = 1;  
			break;  
		case 1:  
			Notice(LanguageManager.GetInst().GetText("TUTORIALTEXT_" + curStep));  
			nextStep = 2;  
			break;  
		case 2:  
			Notice(LanguageManager.GetInst().GetText("TUTORIALTEXT_" + curStep));  
			nextStep = 3;  
			break;  
		case 3:  
			Notice(LanguageManager.GetInst().GetText("TUTORIALTEXT_" + curStep));  
			nextStep = 10;  
			break;  
		case 10:  
			HideNotice();  
			_gameScene.popupTouch.SetActive(true);  
			nextStep = 20;  
			break;  
		case 20:  
			_gameScene.popupTouch.SetActive(false);  
			Notice(LanguageManager.GetInst().GetText("TUTORIALTEXT_" + curStep));  
			nextStep = 30;  
			break;  
		// Lets moving data through and schedules an automatic advance to step 40 after 3.5 seconds
		// instead of waiting for a touch.
		case 30:  
			_bMoveLock = false;  
			HideNotice();  
			_gameScene.popupGuideR.gameObject.SetActive(true);  
			SetVisibleTouchIcon(false);  
			NextStepDelay(3.5f);  
			nextStep = 40;  
			break;  
		case 40:  
			_bMoveLock = true;  
			SetVisibleTouchIcon(true);  
			Notice(LanguageManager.GetInst().GetText("TUTORIALTEXT_" + curStep));  
			nextStep = 41;  
			break;  
		case 41:  
			_gameScene.popupGuideR.gameObject.SetActive(false);  
			_bMoveLock = false;  
			SetVisibleTouchIcon(false);  
			HideNotice();  
			NextStepDelay(2);  
			nextStep = 50;  
			break;  
		case 50:  
			_bMoveLock = true;  
			SetVisibleTouchIcon(true);  
			Notice(LanguageManager.GetInst().GetText("TUTORIALTEXT_" + curStep));  
			nextStep = 60;  
			break;  
		case 60:  
			Notice(LanguageManager.GetInst().GetText("TUTORIALTEXT_" + curStep));  
			nextStep = 80;  
			break;  
		case 80:  
			Notice(LanguageManager.GetInst().GetText("TUTORIALTEXT_" + curStep));  
			nextStep = 90;  
			break;  
		// Sends the AI to a fixed tile while the notice is hidden, then advances to 110 after four
		// seconds.
		case 90:  
			_bMoveLock = false;  
			SetVisibleTouchIcon(false);  
			HideNotice();  
			AIUnit.MoveTo(new Point(13, 16));  
			_tutorialScene.ShowExclamationMark(myUnit);  
			  
			NextStepDelay(4f);  
			nextStep = 110;  
			break;  
		case 110:  
			Notice(LanguageManager.GetInst().GetText("TUTORIALTEXT_" + curStep));  
			SetVisibleTouchIcon(true);  
			AttachCheckPointArrow(1);  
			nextStep = 120;  
			break;  
		// Unlocks the player and waits; CheckPointIn with id 1 advances from here.
		case 120:  
			_bMoveLock = false;  
			myUnit.SetMovingLock(false);  
			SetVisibleTouchIcon(false);  
			HideNotice();  
			SetJoysticGuiderVisible(true);  
			nextStep = 130;  
			break;  
		case 130:  
			SetJoysticGuiderVisible(false);  
			_tutorialScene.DetachGroundArrows();  
			Notice(LanguageManager.GetInst().GetText("TUTORIALTEXT_" + curStep));  
			_bMoveLock = true;  
			myUnit.SetMovingLock(true);  
			SetVisibleTouchIcon(true);  
			_tutorialScene.AttachSpArrow();  
			nextStep = 135;  
			break;  
		case 135:  
			HideNotice();  
			SetVisibleTouchIcon(false);  
			NextStepDelay(2f);  
			nextStep = 140;  
			break;  
		case 140:  
			Notice(LanguageManager.GetInst().GetText("TUTORIALTEXT_" + curStep));  
			SetVisibleTouchIcon(true);  
			SetSkillGuiderVisible(true);  
			nextStep = 150;  
			break;  
		case 150:  
			Notice(LanguageManager.GetInst().GetText("TUTORIALTEXT_" + curStep));  
			nextStep = 160;  
			break;  
		// Waits for EatSp to count six pickups. The text stored here is the warning CheckPointIn
		// shows if checkpoint 2 is reached before step 180.
		case 160:  
			_bMoveLock = false;  
			myUnit.SetMovingLock(false);  
			SetVisibleTouchIcon(false);  
			_exceptionMsg = LanguageManager.GetInst().GetText("TUTORIALTEXT_" + curStep);  
			HideNotice();  
			SetSkillGuiderVisible(false);  
			nextStep = 170;  
			break;  
		case 170:  
			AttachCheckPointArrow(2);  
			Notice(LanguageManager.GetInst().GetText("TUTORIALTEXT_" + curStep));  
			_bMoveLock = true;  
			myUnit.SetMovingLock(true);  
			SetVisibleTouchIcon(true);  
			nextStep = 180;  
			break;  
		case 180:  
			_bMoveLock = false;  
			myUnit.SetMovingLock(false);  
			SetVisibleTouchIcon(false);  
			HideNotice();  
			_exceptionMsg = LanguageManager.GetInst().GetText("TUTORIALTEXT_" + curStep);  
			nextStep = 190;  
			break;  
		case 190:	  
			_tutorialScene.DetachGroundArrows();  
			Notice(LanguageManager.GetInst().GetText("TUTORIALTEXT_" + curStep));  
			_bMoveLock = true;  
			myUnit.SetMovingLock(true);  
			SetVisibleTouchIcon(true);  
			_tutorialScene.AttachItemBoxArrow();  
			nextStep = 200;  
			break;  
		// Waits for EatItemBox, which gives HPPlus_S at this step.
		case 200:  
			_bMoveLock = false;  
			myUnit.SetMovingLock(false);  
			SetVisibleTouchIcon(false);  
			HideNotice();  
			_exceptionMsg = LanguageManager.GetInst().GetText("TUTORIALTEXT_" + curStep);  
			nextStep = 210;  
			break;  
		// _bMoveLock turns on one second later through SetDelayedMoveLock, so syncing continues
		// briefly after the notice appears.
		case 210:  
			Notice(LanguageManager.GetInst().GetText("TUTORIALTEXT_" + curStep));  
			_tutorialScene.DetachObjArrows();  
			SetDelayedMoveLock(1f, true);  
			myUnit.SetMovingLock(true);  
			SetVisibleTouchIcon(true);  
			nextStep = 220;  
			break;  
		case 220:  
			_delayTime = 0f;  
			AttachCheckPointArrow(3);  
			Notice(LanguageManager.GetInst().GetText("TUTORIALTEXT_" + curStep));  
			nextStep = 230;  
			break;  

		case 230:  
			_bMoveLock = false;  
			myUnit.SetMovingLock(false);  
			SetVisibleTouchIcon(false);  
			HideNotice();  
			_exceptionMsg = LanguageManager.GetInst().GetText("TUTORIALTEXT_" + curStep);  
			nextStep = 240;  
			break;  
		case 240:  
			_tutorialScene.DetachGroundArrows();  
			Notice(LanguageManager.GetInst().GetText("TUTORIALTEXT_" + curStep));  
			_bMoveLock = true;  
			myUnit.SetMovingLock(true);  
			SetVisibleTouchIcon(true);  
			_tutorialScene.ShowExclamationMark(myUnit);  
			nextStep = 250;  
			break;  
		// Waits for EatItemBox, which applies SightDecreaseAll_S at this step; step 280 removes
		// that buff.
		case 250:  
			_bMoveLock = false;  
			SetVisibleTouchIcon(false);  
			HideNotice();  
			AIUnit.MoveTo(new Point(14, 18));  
			nextStep = 260;  
			break;  
		case 260:  
			Notice(LanguageManager.GetInst().GetText("TUTORIALTEXT_" + curStep));  
			SetDelayedMoveLock(1f, true);  
			SetVisibleTouchIcon(true);  
			nextStep = 270;  
			break;  
		case 270:  
			Notice(LanguageManager.GetInst().GetText("TUTORIALTEXT_" + curStep));  
			nextStep = 280;  
			break;  
		case 280:  
			RemoveSightBuff();  
			_bMoveLock = false;  
			SetVisibleTouchIcon(false);  
			HideNotice();  
			NextStepDelay(1f);  
			nextStep = 290;  
			break;  
		case 290:  
			AttachCheckPointArrow(4);  
			Notice(LanguageManager.GetInst().GetText("TUTORIALTEXT_" + curStep));  
			SetVisibleTouchIcon(true);  
			_bMoveLock = true;  
			nextStep = 300;  
			break;  
		// Besides waiting for checkpoint 4, this moves the AI away and hides it with a Transparent
		// buff whose 9999 duration lasts until step 350 zeroes it.
		case 300:  
			_bMoveLock = false;
			myUnit.SetMovingLock(false);  
			SetVisibleTouchIcon(false);  
			HideNotice();  
			_exceptionMsg = LanguageManager.GetInst().GetText("TUTORIALTEXT_" + curStep);  
			nextStep = 310;  
			AIUnit.MoveTo(new Point(16, 32));   
				
			_pushedBuff = new Buff(AIUnit,Buff.BuffType.Transparent);  
			_pushedBuff.m_duringTime = 9999;  
			AIUnit.AddBuff(_pushedBuff);  
			break;  
		case 310:  
			_tutorialScene.DetachGroundArrows();  
			Notice(LanguageManager.GetInst().GetText("TUTORIALTEXT_" + curStep));  
			_tutorialScene.AttachItemBoxArrow();  
			nextStep = 320;  
			_bMoveLock = true;  
			myUnit.SetMovingLock(true);  
			SetVisibleTouchIcon(true);  
			break;  
		case 320:  
			_bMoveLock = false;  
			myUnit.SetMovingLock(false);  
			SetVisibleTouchIcon(false);  
			HideNotice();  
			_exceptionMsg = LanguageManager.GetInst().GetText("TUTORIALTEXT_" + curStep);  
			nextStep = 330;  
			break;  
		case 330:	  
			Notice(LanguageManager.GetInst().GetText("TUTORIALTEXT_" + curStep));  
			_tutorialScene.DetachObjArrows();  
			_bMoveLock = true;  
			myUnit.SetMovingLock(true);  
			SetVisibleTouchIcon(true);  
			nextStep = 340;  
			break;  
		case 340:  
			Notice(LanguageManager.GetInst().GetText("TUTORIALTEXT_" + curStep));  
			nextStep = 350;  
			break;  
		case 350:  
			myUnit.SetLockItemUse(true);  
			SetItemGuiderVisible(true);  
			_bMoveLock = false;  
			HideNotice();  
			SetVisibleTouchIcon(false);  
			_tutorialScene.ShowExclamationMark(myUnit);  
			_pushedBuff.m_duringTime = 0;  
			NextStepDelay(2);  
			nextStep = 360;  
			break;  
		case 360:  
			Notice(LanguageManager.GetInst().GetText("TUTORIALTEXT_" + curStep));  
			_bMoveLock = true;
			SetVisibleTouchIcon(true);  
			nextStep = 370;  
			break;  
		case 370:  
			Notice(LanguageManager.GetInst().GetText("TUTORIALTEXT_" + curStep));  
			nextStep = 380;  
			break;  
		// Re-enables item use and waits; ItemUse or NetAttacked moves on from here.
		case 380:  
			_bMoveLock = false;
			myUnit.SetLockItemUse(false);
			SetVisibleTouchIcon(false);  
			HideNotice();  
			nextStep = 390;  
			break;  
		// Hands the player a fresh NetAttack item and points nextStep back to 380 for another
		// attempt.
		case 390:  
			_bMoveLock = true;
			SetVisibleTouchIcon(true);  
			myUnit.SetMovingLock(true);
			Notice(LanguageManager.GetInst().GetText("TUTORIALTEXT_" + curStep));  
			myUnit.EatItem(new Buff(myUnit, Buff.BuffType.NetAttack));  
			nextStep = 380;  
			break;  
		case 400:  
			// Clears any advance scheduled by ItemUse, so a pending timer cannot move the tutorial
			// on from 400 by itself.
			delayToNextStep = 0.0f;  
			Notice(LanguageManager.GetInst().GetText("TUTORIALTEXT_" + curStep));  
			SetItemGuiderVisible(false);  
			_bMoveLock = true;  
			SetVisibleTouchIcon(true);  
			myUnit.SetMovingLock(true);  
			nextStep = 420;  
			break;  
		// Waits for TagEvent, which tags and stuns the AI.
		case 420:  
			myUnit.SetMovingLock(false);  
			AIUnit.MoveTo(new Point(12, 40));  
			_bMoveLock = false;  
			SetVisibleTouchIcon(false);  
			HideNotice();  
			_exceptionMsg = LanguageManager.GetInst().GetText("TUTORIALTEXT_" + curStep);  
			nextStep = 430;  
			break;  
		case 430:  
			AttachCheckPointArrow(6);  
			Notice(LanguageManager.GetInst().GetText("TUTORIALTEXT_" + curStep));  
			SetDelayedMoveLock(1f, true);  
			SetVisibleTouchIcon(true);  
			myUnit.SetMovingLock(true);  
			nextStep = 440;  
			break;  
		case 440:  
			_delayTime = 0f;  
			myUnit.SetMovingLock(false);  
			_bMoveLock = false;  
			SetVisibleTouchIcon(false);  
			HideNotice();  
			_exceptionMsg = LanguageManager.GetInst().GetText("TUTORIALTEXT_" + curStep);  
			nextStep = 450;  
			break;  
		case 450:
			_tutorialScene.DetachGroundArrows();  
			Notice(LanguageManager.GetInst().GetText("TUTORIALTEXT_" + curStep));  
			_tutorialScene.AttachItemBoxArrow();  
			_bMoveLock = true;  
			SetVisibleTouchIcon(true);  
			myUnit.SetMovingLock(true);  
			nextStep = 460;  
			break;  
		case 460:  
			myUnit.SetMovingLock(false);  
			_bMoveLock = false;  
			SetVisibleTouchIcon(false);  
			HideNotice();  
			_exceptionMsg = LanguageManager.GetInst().GetText("TUTORIALTEXT_" + curStep);  
			nextStep = 470;  
			break;  
		// Releases the AI from the stun set in TagEvent and moves it, then advances to 480 after
		// 2.5 seconds.
		case 470:
			myUnit.SetMovingLock(true);  
			_tutorialScene.ShowExclamationMark(myUnit);  
			_tutorialScene.DetachObjArrows();  
			AIUnit.SetStunTime(0f);  
			AIUnit.SetMovingLock(false);  
			AIUnit.MoveTo(new Point(13, 51));  
			NextStepDelay(2.5f);  
			nextStep = 480;  
			break;  
		// Restores the box hidden in OpenItemBoxFirst and clears its islunch mark. If the player
		// is not already on it, the player is moved to the box's position. No delay is set, so
		// step 490 waits for a touch.
		case 480:  
			_itemBox.renderer.enabled = true;  
			_itemBox.collider2D.enabled = true;  
			_itemBox.islunch = false;  
			if (myUnit.itemBox != _itemBox)  
				myUnit.SetPosition(_itemBox.transform.position);  
			nextStep = 490;  
			break;  
		case 490:  
			AttachCheckPointArrow(7);  
			SetDelayedMoveLock(1f, true);  
			AIUnit.SetMovingLock(true);  
			
			Notice(LanguageManager.GetInst().GetText("TUTORIALTEXT_" + curStep));  
			SetVisibleTouchIcon(true);  
			nextStep = 500;  
			break;  
		case 500:
			_delayTime = 0f;  
			myUnit.SetMovingLock(false);  
			_bMoveLock = false;  
			HideNotice();  
			SetVisibleTouchIcon(false);  
			_exceptionMsg = LanguageManager.GetInst().GetText("TUTORIALTEXT_" + curStep);  
			nextStep = 510;  
			break;  
		case 510:
			_tutorialScene.DetachGroundArrows();  
			Notice(LanguageManager.GetInst().GetText("TUTORIALTEXT_" + curStep));  
			SetVisibleTouchIcon(true);  
			_bMoveLock = true;  
			myUnit.SetMovingLock(true);  
			nextStep = 520;  
			break;  
		// Waits for BushIn to report the player entering a bush.
		case 520:  
			_bMoveLock = false;  
			myUnit.SetMovingLock(false);  
			HideNotice();  
			SetVisibleTouchIcon(false);  
			_exceptionMsg = LanguageManager.GetInst().GetText("TUTORIALTEXT_" + curStep);  
			nextStep = 530;  
			break;  
		// Takes 15 HP from the AI before showing the notice.
		case 530:  
			AIUnit.OffsetHp(-15);  
			Notice(LanguageManager.GetInst().GetText("TUTORIALTEXT_" + curStep));  
			_bMoveLock = true;  
			myUnit.SetMovingLock(true);  
			SetVisibleTouchIcon(true);  
			nextStep = 540;  
			break;  
		// Queues a patrol for the AI: one MoveTo, then the two reserved points three times over.
		// GameResult advances from this step.
		case 540:  
			_bMoveLock = false;  
			SetVisibleTouchIcon(false);  
			HideNotice();  
			AIUnit.SetMovingLock(false);  
			AIUnit.MoveTo(new Point(21, 44));  
			for (int i = 0; i < 3; i++)  
			{  
				AIUnit.MoveToReserv(new Point(23, 44));  
				AIUnit.MoveToReserv(new Point(18, 50));  
			}  
			nextStep = 550;  
			break;  
		case 550:  
			Notice(LanguageManager.GetInst().GetText("TUTORIALTEXT_" + curStep));  
			_bMoveLock = true;  
			myUnit.SetMovingLock(true);  
			SetVisibleTouchIcon(true);  
			nextStep = 560;  
			break;  
		// Opens the game over UI through the player's scene maker and sets nextStep back to 0.
		// Apart from the player's HP and acquired SP, the arguments are fixed.
		case 560:  
			SetVisibleTouchIcon(false);  
			HideNotice();  
			myUnit.sceneMaker.StartCoroutine(myUnit.sceneMaker.ShowGameOverUI(0, true, 1, (int)myUnit.GetHp(), myUnit.GetAcquireSp(),0 , 0 , 0));  
			nextStep = 0;  
			break;  
		}  
	}  
  
	void AttachCheckPointArrow(int checkPointID)  
	{  
		// Places a ground arrow at the average tile centre of the checkpoint's tiles.
		Vector2 pos = GetCheckPointCenter(checkPointID);  
		_tutorialScene.AttachGroundArrow(pos);  
	}  
  
	Vector2 GetCheckPointCenter(int checkPointID)  
	{  
		// Sums the centre of every tile in the checkpoint and divides by the count. For tiles
		// centred at (0,0) and (2,4) the result is (1,2). An empty list divides zero by zero and
		// gives NaN components.
		List<Point> checkPointList = MapManager.GetInst().GetCheckPointList(checkPointID);  
		Vector2 centerPos = Vector2.zero;  
		foreach (Point pt in checkPointList)  
		{  
			centerPos += MapManager.GetInst().GetTileCenterPos(pt.x, pt.y);  
		}  
		return centerPos/(float)checkPointList.Count;  
	}  
  
	public void GameResult()  
	{  
		// Only step 540 reacts to the game result.
		if (curStep == 540)  
		{  
			NextStepTouch();  
		}  
	}  
  
	public bool OnCheckHp(Unit _unit)  
	{  
		// Returns true for any check on the player's unit, whether or not it died. HP of zero or
		// less starts one revival, and bDying stops further checks from starting another until it
		// finishes.
		if (myUnit == _unit)  
		{  
			if (myUnit.GetHp() <= 0 && !myUnit.bDying)  
			{  
				myUnit.bDying = true;  
				myUnit.SetMovingLock(true);  
				myUnit.StartCoroutine(ComeBackAlive());  
			}  
			return true;  
		}  
		return false;  
	}  
  
	IEnumerator ComeBackAlive()  
	{  
		// After two seconds the player gets 25 HP back and the warning is armed. The second Notice
		// replaces ExceptionMsg's text with the death message but keeps its locks and
		// _bIgnoreLocked.
		yield return new WaitForSeconds(2);  
		myUnit.bDying = false;  
		myUnit.OffsetHp(25);  
		ExceptionMsg();  
		Notice(LanguageManager.GetInst().GetText("TUTORIAL_DIE"));  
	}  
  
	public void BushIn(Unit _unit)  
	{  
		if (myUnit == _unit && curStep == 520)  
		{  
			NextStepTouch();  
		}  
	}  
  
	public void MoveBack(Unit myUnit, int curDir)  
	{  
		int sx, sy;  
		// Converts the unit's network position to iso tile coordinates. The offset table used
		// depends on whether the row sy is even or odd.
		MapManager.GetInst().GetIsoTilePos(myUnit.netPos, out sx , out sy);  
		Vector2[] evenArray = {new Vector2(-1, 1), new Vector2(-1, -1), new Vector2(0, 1), new Vector2(0, -1)};  
		Vector2[] oddArray = {new Vector2(0, 1), new Vector2(0, -1), new Vector2(1, 1), new Vector2(1, -1)};  
		Vector2[] targetArray;  
		// curDir is looked up in this list, and its index picks the offset; an unknown value falls
		// back to index 0. For example, an even sy and curDir 9 give index 2 and offset (0,1), so
		// the unit moves to row sy+1 in the same column.
		int[] iDirection = {7, 1, 9, 3};  
		if (sy % 2 == 0)  
			targetArray = evenArray;  
		else  
			targetArray = oddArray;  
	  
		int foundIdx = 0;  
		for (int i=0 ; i<iDirection.Length ; i++)  
		{  
			if (iDirection[i] == curDir)  
			{  
				foundIdx = i;  
				break;  
			}  
		}  
		  
		sx += (int)targetArray[foundIdx].x;  
		sy += (int)targetArray[foundIdx].y;  
		Vector2 newPos = MapManager.GetInst().GetTileCenterPos(sx, sy);  
		// Keeps the unit's current z so that only the map position changes.
		myUnit.SetPosition(new Vector3(newPos.x, newPos.y, myUnit.transform.localPosition.z));  
	}  

	/// <summary>
	/// The first box opened on step 460 is hidden and marked with islunch. Step 480
	/// restores it and moves the player back onto it, so it can be opened again.
	/// </summary>
	public void OpenItemBoxFirst(Unit unit, ItemBox_obj itemBox)  
	{  
		// Only the player's box at step 460 counts. NextStepTouch runs before the box is hidden,
		// and the box is then stored for step 480.
		if (myUnit == unit && curStep == 460)  
		{  
			NextStepTouch();  
			itemBox.renderer.enabled = false;  
			itemBox.collider2D.enabled = false;  
			itemBox.islunch = true;  
			_itemBox = itemBox;  
		}  
	}  
  
	public void TagEvent(Unit _1P, Unit _2P)  
	{  
		// Only the player tagging the AI at step 420 counts. Tagging also strips the player's own
		// transparency. The AI is stunned for 99999 seconds and locked after the step advances,
		// until step 470 clears both.
		if (myUnit == _1P && AIUnit == _2P && curStep == 420)  
		{  
			_2P.TagMe();  
			  
			_1P.UpdateIconState();  
			if (_1P.IsOnTransparent())  
			{  
				_1P.RemoveTransparent();  
			}  
  
			NextStepTouch();  
			_2P.SetStunTime(99999f);  
			_2P.SetMovingLock(true);  
		}  
	}  
  
	void RemoveSightBuff()  
	{  
		// Ends only the first SightDecreaseAll_S buff found by zeroing its duration, then calls
		// UpdateEffectsTime with 10 seconds.
		foreach(Buff _buff in myUnit.GetBuffList())  
		{  
			if (_buff.GetType() == Buff.BuffType.SightDecreaseAll_S)  
			{  
				_buff.m_duringTime = 0;  
				break;  
			}  
		}  
		myUnit.UpdateEffectsTime(10f);  
	}  
  
	IEnumerator RequestWebTutorialReward()  
	{  
		// Posts id 1 to lobby/getOnceReward. On error it reports through WebRequestNetError and
		// stays out of the lobby; on success it parses the reward and then goes to the lobby.
		JsonObjectCollection tempCollection = new JsonObjectCollection();  
  
		tempCollection.Add(new JsonNumericValue("id", 1));  
		string paramString = "lobby/getOnceReward";  
		WWW w = WServer.GetInst().RequestT(paramString, tempCollection.ToString());  
		yield return w;  
		if (w.error != null)  
		{  
			PlayerManager.GetInst().WebRequestNetError(w, paramString);  
		}  
		else  
		{  
			PlayerManager.GetInst().ParseOnceRewardData(w.text);  
			MatchServer.GetInst().GoToLobby();  
		}  
	}  
  
	public void Clear()  
	{  
		bActiveTutorial = false;  
		_bMoveLock = false;  
		  
		// The tutorial pref is 0 until the first clear, so only that clear requests the reward. It
		// is set to 1 right after the request starts, so later clears go straight to the lobby.
		if (PlayerPrefs.GetInt("tutorial", 0) == 0)  
		{  
			_gameScene.StartCoroutine(RequestWebTutorialReward());  
		}  
		else  
		{  
			MatchServer.GetInst().GoToLobby();  
		}  
		PlayerPrefs.SetInt("tutorial", 1);  
  
		// Reports full progress on an achievement through Unity's Social API only when the player
		// is signed in; the callback just prints the result.
		if (PlayerManager.GetInst().IS_GPGS_AUTHENTICATED)  
		{  
			Social.ReportProgress("ACHIEVEMENT_ID_PLACEHOLDER", 100.0, (bool success) => {MonoBehaviour.print ("Quest2 : " + success);});  
		}  
	}  
  
	void SetDelayedMoveLock(float time, bool bLocked)  
	{  
		// UpdateTimers applies the value once time seconds pass, and a new call replaces any
		// pending one.
		delayedMoveLock = bLocked;  
		_delayTime = time;  
	}  
  
	public void AddAIComUser()  
	{  
		// The opponent's match event is built locally with the player's country code.
		// OtherUserJoin returns the new User, which is flagged as AI with an automatic idle state
		// and kept for OpenGameScene.
		string s = "{\"api\":\"evt:match\",\"ref\":{\"srl\":\"54894afe9515bc7d2526f4fe\",\"brief\":{\"_id\":\"[AI]Doom\",\"_level\":1,\"charInfo\":{\"charId\":105,\"level\":1},\"country\":\"" + PlayerManager.GetInst().countryCode + "\",\"equipList\":[]}}}";  
  
		User newUser = UserManager.GetInst().OtherUserJoin(s);  
  
		newUser.isAI = true;  
		newUser._bAutoIdleState = true;  
		_AIUser = newUser;  
	}  
  
	void SendSingleMovingData()  
	{  
		// Builds an evt:sync message whose ref holds, under the player's id, a fixed ddt of 100
		// and the last received collection, and passes it to MsgProcess. Only the latest payload
		// is sent, and ones overwritten by RecvMovingData are dropped.
		if (IsEnQueueData)  
		{  
			IsEnQueueData = false;  
			  
			JsonObjectCollection tempCollection = new JsonObjectCollection();  
			tempCollection.Add(new JsonStringValue("api", "evt:sync"));  
			JsonObjectCollection refCollection = new JsonObjectCollection("ref");  
			JsonObjectCollection values = new JsonObjectCollection(PlayerManager.GetInst().GetId());  
			values.Add(new JsonNumericValue("ddt", 100f));  
			  
			values.Add(RecvedData);  
			  
			refCollection.Add(values);  
			tempCollection.Add(refCollection);  
			  
			MatchServer.GetInst().MsgProcess(tempCollection.ToString());  
		}  
	}  
  
	public void RecvMovingData(JsonObjectCollection _data)  
	{  
		// Stores the payload for the next 0.1 second tick; a second call before that tick replaces
		// the first.
		IsEnQueueData = true;  
		RecvedData = _data;  
	}  
  
	public void UpdateTimers()  
	{  
		float rTime = Time.time;  
		// Steps elapsedTime forward in 0.1 increments until it is within 0.1 of now. For example,
		// with elapsedTime 0 and Time.time 0.35 it ends at 0.3, and one sync is sent however many
		// ticks were missed.
		if (rTime - elapsedTime >= 0.1f)  
		{  
			while (rTime - elapsedTime > 0.1f)  
			{  
				elapsedTime += 0.1f;  
			}  
			  
			if (!_bMoveLock)  
			{  
				SendSingleMovingData();  
			}  
		}  
  
		// When the SetDelayedMoveLock timer expires, it writes delayedMoveLock into _bMoveLock. Steps
		// 220, 440 and 500 zero _delayTime so a pending timer cannot relock movement after they
		// have unlocked it.
		if (_delayTime > 0)  
		{  
			_delayTime -= Time.deltaTime;  
			  
			if (_delayTime <= 0)  
			{  
				_delayTime = 0;  
				_bMoveLock = delayedMoveLock;  
			}  
		}  
		  
		// Counts down with the frame time and calls NextStepTouch once at zero. If _bIgnoreLocked
		// is set at that moment, the call only clears the warning.
		if (delayToNextStep > 0)  
		{  
			delayToNextStep -= Time.deltaTime;  
			  
			if (delayToNextStep <= 0)  
			{  
				delayToNextStep = 0;  
				NextStepTouch();  
			}  
		}  
	}  
  
	/// <summary>
	/// Tutorial is not a MonoBehaviour, so Unity does not call this itself; its owner has to call
	/// it every frame for the timers and syncing to run.
	/// </summary>
	public void Update()  
	{  
		UpdateTimers();  
	}  
  
}  
