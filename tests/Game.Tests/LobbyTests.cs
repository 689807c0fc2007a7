/*
 * Tests the SLobby scene, whose slobby_sceneMaker Stage.Lobby returns once the first scene has
 * logged in. Server state is arranged in Stage.Web.Record before login. The tests then read that
 * same record to see what the game sent back, next to what it shows. Steps that wait on the server
 * or on a countdown are polled with Stage.Until. The tests cover the time reward, ads, nickname
 * rules and costs, options and language, the order of the opening popups, revival, and the exit
 * and scene buttons.
 */
using System;
using UnityEngine;
using Xunit;

// The lobby's jobs, through slobby_sceneMaker after the first scene has logged in.
public class LobbyTests
{
	public LobbyTests()
	{
		Stage.Reset();
	}

	static string Text(string path)
	{
		return GameObject.Find(path).GetComponent<UILabel>().text;
	}

	static int Now()
	{
		// Unix seconds, the same unit as the record's timeRewardTime.
		return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
	}

	static string OkText(slobby_sceneMaker lobby)
	{
		// Returns null while the dialog is hidden, so a test can tell "no message" apart from a
		// message's text.
		return lobby.okDialog.activeSelf ? lobby.okDialog.transform.FindChild("Dialog").FindChild("body").GetComponent<UILabel>().text : null;
	}

	[Fact]
	public void LoginShowsThePlayerAndTheTimeRewardCountdown()
	{
		// The first reward waits a minute after the last: the countdown shows one more minute.
		Stage.Web.Record.timeRewardTime = Now() + 30;
		slobby_sceneMaker lobby = Stage.Lobby();
		Assert.Equal("Player", Text("/UI Root/Panel1/nickname"));
		Assert.Equal("3000", lobby.userGold.text);
		Assert.Contains(Engine.Objects, o => o.name == "rabbit(Clone)");
		Assert.Equal("00:01", lobby.timeRewardSecondsLabel.text);
		Assert.Equal("Player", FriendManager.GetInst().GetMe().GetShowName());

		// The first scene opened again logs in again and reads the player's things afresh.
		Stage.Web.Record.pets.Add(new Servers.OwnedItem { id = "p1", csvId = 1 });
		// Stage.Say runs a Player command; "scene Start" reloads the first scene, which logs in
		// and goes on to SLobby.
		Stage.Say("scene Start");
		Engine.Frame();
		Stage.Scene<slobby_sceneMaker>("SLobby");
		// Three equipment items come from the default record, and the pet added after the first
		// login is now read too.
		Assert.Equal(3, PlayerManager.GetInst().GetEquipList().Count);
		Assert.Single(PlayerManager.GetInst().GetPetMap());
	}

	[Fact]
	public void FailedLoginShowsItsMessageAndStays()
	{
		// With the web server stopped, login fails; finally restarts it even when an assert
		// throws, so later tests have a server.
		Stage.Web.Stop();
		try
		{
			Application.LoadLevel("Start");
			// The maker may be null while Start is still loading; the message begins with the
			// socket error's text.
			Stage.Until(() => Stage.Maker<start_sceneMaker>() != null && Stage.Maker<start_sceneMaker>().messageLabel.text.StartsWith("Connection refused"));
			// Running 0.2 s more shows that the failed login does not leave the Start scene.
			Engine.Run(0.2f);
			Assert.Equal("Start", Application.loadedLevelName);
		}
		finally
		{
			Stage.Web.Start();
		}
	}

	[Fact]
	public void TimeRewardOpensTheGoldBoxWhenDueAndNotBefore()
	{
		slobby_sceneMaker lobby = Stage.Lobby();
		// With no timeRewardTime in the record, the reward is shown as free.
		Assert.Equal("Free", lobby.timeRewardSecondsLabel.text);
		lobby.TimeRewardClick();
		Stage.Until(() => lobby.rewardGoldBox.activeSelf);
		// The first OK opens the box and pays: 3000 + 100 = 3100. The second OK closes it and
		// restarts the countdown.
		lobby.OnGoldBoxCheckOk();
		Stage.Until(() => lobby.goldBoxOkBtn.activeSelf);
		Assert.Equal("3100", lobby.userGold.text);
		lobby.OnGoldBoxCheckOk();
		Stage.Until(() => lobby.timeRewardSecondsLabel.text == "00:09");
		Assert.False(lobby.rewardGoldBox.activeSelf);

		// Clicking before the reward is due shows no loading panel, and the server's gold stays at
		// 3100.
		lobby.TimeRewardClick();
		Assert.False(lobby.preLoading.activeSelf);
		Assert.Equal(3100, Stage.Web.Record.gold);
	}

	[Fact]
	public void FinishedAdAddsItsGold()
	{
		slobby_sceneMaker lobby = Stage.Lobby();
		lobby.ShowAds();
		// The ad's reward arrives asynchronously: 3000 + 100 gold.
		Stage.Until(() => PlayerManager.GetInst().GetGold() == 3100);
		Assert.Equal("3100", lobby.userGold.text);
	}

	[Fact]
	public void NicknameIsFreeOnceThenCostsGold()
	{
		slobby_sceneMaker lobby = Stage.Lobby();
		lobby.OnChangeNick();
		Assert.True(lobby.nickDialog.activeSelf);

		// An empty name is ignored without any message.
		lobby.nickInput.value = string.Empty;
		lobby.OnNickInputOk();
		Assert.Null(OkText(lobby));

		// The space and the "!" are rejected on the client, before any request is sent.
		lobby.nickInput.value = "no way!";
		lobby.OnNickInputOk();
		Assert.Equal("Special characters are not allowed.", OkText(lobby));
		lobby.OnOpenOkClick();

		// "Taken" is refused by the server's reply, so the test waits for the dialog.
		lobby.nickInput.value = "Taken";
		lobby.OnNickInputOk();
		Stage.Until(() => OkText(lobby) != null);
		Assert.Equal("That nickname is already taken.", OkText(lobby));
		lobby.OnOpenOkClick();

		// The first rename is free, so gold stays at 3000.
		lobby.nickInput.value = "Hana";
		lobby.OnNickInputOk();
		Stage.Until(() => !lobby.nickDialog.activeSelf);
		Assert.Equal("Hana", Text("/UI Root/Panel1/nickname"));
		Assert.Equal(3000, PlayerManager.GetInst().GetGold());

		// The second rename costs 500: 3000 − 500 = 2500, and the server record takes the new
		// name.
		lobby.OnChangeNick();
		lobby.nickInput.value = "Mina";
		lobby.OnNickInputOk();
		Stage.Until(() => !lobby.nickDialog.activeSelf);
		Assert.Equal(2500, PlayerManager.GetInst().GetGold());
		Assert.Equal("Mina", Stage.Web.Record.name);

		// The Lobby scene's ranking row shows the new name.
		Application.LoadLevel("Lobby");
		lobby_sceneMaker ranking = Stage.Scene<lobby_sceneMaker>("Lobby");
		// The player's row comes first, and child 3 is its name label.
		Assert.Equal("Mina", ranking.friendListGrid.GetComponentsInChildren<lobby_rankSlot>()[0].transform.GetChild(3).GetComponent<UILabel>().text);
	}

	[Fact]
	public void PaidNicknameNeedsTheGold()
	{
		// isNaming = 1 makes the rename a paid one; with only 100 gold it is refused, and the
		// record's name is unchanged.
		Stage.Web.Record.isNaming = 1;
		Stage.Web.Record.gold = 100;
		slobby_sceneMaker lobby = Stage.Lobby();
		lobby.OnChangeNick();
		lobby.nickInput.value = "Hana";
		lobby.OnNickInputOk();
		Assert.Equal("Not enough gold.", OkText(lobby));
		Assert.Equal("Player", Stage.Web.Record.name);
	}

	[Fact]
	public void OptionsKeepMutesAndChangeTheLanguage()
	{
		slobby_sceneMaker lobby = Stage.Lobby();
		lobby.OnOpenOption();
		Assert.True(lobby.optDialog.activeSelf);
		// The toggle's value is set first and then its handler is called, as the UI would do; the
		// handler stores 1 in PlayerPrefs.
		lobby.optMuteBgm.value = true;
		lobby.OnOptionMuteBgm(lobby.optMuteBgm);
		Assert.Equal(1, PlayerPrefs.GetInt("muteBgm"));
		lobby.optMuteSound.value = true;
		lobby.OnOptionMuteSound(lobby.optMuteSound);
		Assert.Equal(1, PlayerPrefs.GetInt("muteSound"));

		// Opening statistics closes the option dialog.
		lobby.OnOptionOpenStatistics();
		Assert.False(lobby.optDialog.activeSelf);
		// Character 100 is the one hidden character owned; three are for sale.
		Assert.Equal("0/3", lobby.statisticsPanel.transform.FindChild("Grid").FindChild("charCnt").GetChild(0).GetComponent<UILabel>().text);
		Assert.Equal("1/2", lobby.statisticsPanel.transform.FindChild("Grid").FindChild("hiddenCharCnt").GetChild(0).GetComponent<UILabel>().text);
		lobby.OnOptionCloseStatistics();
		lobby.OnCreditOpen();
		Assert.True(lobby.creditPanel.activeSelf);
		lobby.OnCloseCredits();
		lobby.OnCloseOption();
		Assert.False(lobby.optDialog.activeSelf);

		lobby.OnOpenOption();
		lobby.OnOptionOpenLanguage();
		// The language button is clicked by its path. The change reloads SLobby, so the test waits
		// for a new maker and then fetches it.
		Stage.Say("click OnOptionChangeLanguage /SceneMaker/optDialog/Dialog/Panel2/Korean");
		Stage.Until(() => Stage.Maker<slobby_sceneMaker>() != lobby);
		Stage.Scene<slobby_sceneMaker>("SLobby");
		// The button's label now comes from the Korean text.
		Assert.Equal("캐릭터 뽑기\n1000 골드", Text("/UI Root/Panel1/CharpickBtn/child0/child0"));
		Assert.Equal("Korean", PlayerPrefs.GetString("localLanguage"));
	}

	[Fact]
	public void MutedMusicShowsOnItsToggleAfterARestartAndOneClickUnmutes()
	{
		PlayerPrefs.SetInt("muteBgm", 1);
		slobby_sceneMaker lobby = Stage.Lobby();
		lobby.OnOpenOption();
		// The pref is set before login; one frame after the option dialog opens, the toggle
		// reflects it.
		Engine.Frame();
		Assert.True(lobby.optMuteBgm.value);
		// OnClick flips the toggle, and the handler then stores 0.
		lobby.optMuteBgm.SendMessage("OnClick");
		lobby.OnOptionMuteBgm(lobby.optMuteBgm);
		Assert.Equal(0, PlayerPrefs.GetInt("muteBgm"));
	}

	[Fact]
	public void OpeningPopupsComeInTheirOrder()
	{
		// Several popups are queued at once: gold adder 200, unlocked character 200, 3 revivals,
		// review step 1 and ad revival odds of 100. SLobby is then reloaded so it shows them.
		Stage.Web.Record.characters[200] = 1;
		Stage.Web.Record.lostRepeatVictoryCnt = 3;
		Stage.Lobby();
		PlayerManager player = PlayerManager.GetInst();
		player.SetGoldAdder(200);
		player.questCharacterList.Add(200);
		player.revivalCnt = 3;
		PlayerPrefs.SetInt("reviewStep", 1);
		PlayerPrefs.SetInt("adRevivalProb", 100);
		Application.LoadLevel("SLobby");
		Engine.Frame();
		slobby_sceneMaker lobby = Stage.Scene<slobby_sceneMaker>("SLobby");

		// The gold box comes first; the unlock box stays hidden until the gold is taken.
		Assert.True(lobby.rewardGoldBox.activeSelf);
		Assert.False(lobby.unlockBox.activeSelf);
		lobby.OnGoldBoxCheckOk();
		Stage.Until(() => lobby.goldBoxOkBtn.activeSelf);
		lobby.OnGoldBoxCheckOk();
		Stage.Until(() => lobby.unlockBox.activeSelf);
		// 3000 + 200 = 3200.
		Assert.Equal(3200, player.GetGold());

		lobby.OnCharUnlockOk();
		Stage.Until(() => lobby.rwHint.activeSelf);
		// Unlocking mounts character 200 both in the game and in the server record.
		Assert.Equal(200, player.GetCurCharacter().GetChar().GetId());
		Assert.Equal(200, Stage.Web.Record.mountCharacterCsvId);

		// Closing the review box opens the retire dialog, which offers to keep the 3-win streak.
		lobby.OnCloseReviewBox();
		Assert.True(lobby.retireDialog.activeSelf);
		Assert.Equal("Keep your 3-win streak?", lobby.retireDialog.transform.FindChild("Dialog").FindChild("Label").GetComponent<UILabel>().text);
		lobby.OnRevivalByGold();
		Stage.Until(() => player.RepeatCount == 3);
		// In the game, 3200 − 300 = 2900; the record's 2700 is its own 3000 less the same 300.
		Assert.Equal(2900, player.GetGold());
		Assert.Equal(2700, Stage.Web.Record.gold);
	}

	[Fact]
	public void RevivalByAdCostsNoGoldAndByGoldNeedsIt()
	{
		Stage.Web.Record.gold = 100;
		Stage.Web.Record.lostRepeatVictoryCnt = 2;
		slobby_sceneMaker lobby = Stage.Lobby();
		// The revival panel is opened directly for a 2-win streak; with 100 gold, reviving by gold
		// is refused.
		lobby.OpenAdRevivalPanel(2);
		lobby.OnRevivalByGold();
		Assert.Equal("Not enough gold.", OkText(lobby));
		lobby.AdRevivalShowAd();
		Stage.Until(() => PlayerManager.GetInst().RepeatCount == 2);
		// Reviving by ad restores the streak and leaves the 100 gold untouched.
		Assert.Equal(100, PlayerManager.GetInst().GetGold());
	}

	[Fact]
	public void EscapeAsksToExitAndButtonsOpenTheOtherScenes()
	{
		slobby_sceneMaker lobby = Stage.Lobby();
		Input.PressKey(KeyCode.Escape);
		Engine.Frame();
		Assert.True(lobby.exitDialog.activeSelf);
		lobby.OnExitCancel();
		Assert.False(lobby.exitDialog.activeSelf);

		// The default 3000 gold is enough to open the shop.
		lobby.GoToShop();
		Stage.Scene<shop_sceneMaker>("Shop");
		Application.LoadLevel("SLobby");
		Stage.Scene<slobby_sceneMaker>("SLobby").GoToCharScene();
		Stage.Until(() => Application.loadedLevelName == "Char");
	}

	[Fact]
	public void ShopNeedsTheDrawGold()
	{
		Stage.Web.Record.gold = 999;
		slobby_sceneMaker lobby = Stage.Lobby();
		lobby.GoToShop();
		// With 999 gold the shop does not open: half a second later, SLobby is still loaded.
		Engine.Run(0.5f);
		Assert.Equal("SLobby", Application.loadedLevelName);
	}
}
