/*
 * Drives the Lobby scene through Stage. Each test logs in with Stage.Lobby, then loads "Lobby" and
 * fetches that scene's lobby_sceneMaker. Any Player record or friend data must be set before that
 * load, because the scene reads it as it opens. After a button has moved to another scene, Reopen
 * loads the lobby again and returns its new maker. The tests cover the profile and ranking, the
 * scene buttons, the exit panel, the status bar, and going forward and back through League and
 * Mode.
 */
using Servers;
using UnityEngine;
using Xunit;

// The other lobby (the Lobby scene), its status bar, the League and Mode scenes and going back, as
// the Player opens it with "scene Lobby" after the first scene has logged in.
public class LobbySceneTests
{
	public LobbySceneTests()
	{
		// xUnit builds a new instance for every test, so this reset runs before each one.
		Stage.Reset();
	}

	static lobby_sceneMaker OpenLobby()
	{
		// Login comes first; the Lobby scene is loaded only after it has finished.
		Stage.Lobby();
		return Reopen();
	}

	static lobby_sceneMaker Reopen()
	{
		Application.LoadLevel("Lobby");
		// Each load makes a new maker, so a reference held from before a scene change must not be
		// used afterwards.
		return Stage.Scene<lobby_sceneMaker>("Lobby");
	}

	// The Lobby scene's mode button, as the scene holds it.
	static lobby_modeSelectBtn ModeButton()
	{
		// If the path is missing, Find returns null and the test fails with a
		// NullReferenceException.
		return GameObject.Find("/UI Root/Panel1/modeSelectBtn").GetComponent<lobby_modeSelectBtn>();
	}

	static string Status(string label)
	{
		// The label is found by its child name under PlayerStatus, such as "GoldLabel" or
		// "GemLabel".
		return GameObject.Find("PlayerStatus").transform.FindChild(label).GetComponent<UILabel>().text;
	}

	static string Sprite(Transform t)
	{
		return t.GetComponent<UISprite>().spriteName;
	}

	[Fact]
	public void LobbyShowsClassNamePetAndTheRankingWithThePlayerFirst()
	{
		// These record values are set before Stage.Lobby, so login reads them as the player's
		// class, rank points and mounted pet.
		Stage.Web.Record.characters[101] = 1;
		Stage.Web.Record.mountCharacterCsvId = 101;
		Stage.Web.Record.rankPoint = 1234;
		Stage.Web.Record.pets.Add(new OwnedItem { id = "p1", csvId = 2 });
		Stage.Web.Record.mountPetId = "p1";
		Stage.Lobby();
		// Friends are added after login but before the scene loads, so the ranking built on load
		// includes them.
		FriendManager.GetInst().AddFriend(new Friend("a", "Ann", 5000, 0));
		FriendManager.GetInst().AddFriend(new Friend("c", "Cid", 10, 0));
		FriendManager.GetInst().AddFriend(new Friend("b", "Bo", 900, 0));
		Application.LoadLevel("Lobby");
		lobby_sceneMaker lobby = Stage.Scene<lobby_sceneMaker>("Lobby");

		Assert.Equal("ui_ch_package_" + CharManager.GetInst().GetCharInfo(101).GetClass(), lobby.userClass.spriteName);
		Assert.Equal("Player", lobby.userName.text);
		Assert.Equal("Turtle", lobby.petName.text);
		Assert.Equal("pet_turtle_thumbnail", Sprite(lobby.petSlotPrefab.transform.FindChild("pet")));

		// Ranked by score (Ann 1, the player 2, Bo 3, Cid 4), shown with the player on top.
		lobby_rankSlot[] cells = lobby.friendListGrid.GetComponentsInChildren<lobby_rankSlot>();
		// The grid has three friends plus the player.
		Assert.Equal(4, cells.Length);
		// In each row, child 0 is the medal, 1 the rank number, 3 the name, 4 the score and 5 the
		// button.
		Transform me = cells[0].transform;
		Assert.Equal("lobby_rankbar_me", Sprite(me));
		Assert.Equal("lobby_medal2", Sprite(me.GetChild(0)));
		Assert.Equal("Player", me.GetChild(3).GetComponent<UILabel>().text);
		// 1234 points are shown with a thousands separator.
		Assert.Equal("1,234", me.GetChild(4).GetComponent<UILabel>().text);
		Assert.Equal("lobby_letter_btn", Sprite(me.GetChild(5).GetChild(0)));
		Assert.Equal("lobby_medal1", Sprite(cells[1].transform.GetChild(0)));
		// The player's own row has the letter button; a friend's row has the send button.
		Assert.Equal("lobby_send_btn", Sprite(cells[1].transform.GetChild(5).GetChild(0)));
		Transform last = cells[3].transform;
		Assert.Equal("Cid", last.GetChild(3).GetComponent<UILabel>().text);
		// Rank 4 gets no medal, so its number label shows "4" instead.
		Assert.False(last.GetChild(0).gameObject.activeSelf);
		Assert.Equal("4", last.GetChild(1).GetComponent<UILabel>().text);
	}

	[Fact]
	public void ButtonsOpenTheirScenesAndTutorialStarts()
	{
		lobby_sceneMaker lobby = OpenLobby();
		lobby.OnCharacterBtnClick();
		Stage.Scene<char_sceneMaker>("Char");
		// Every button leaves the lobby, so each check ends with Reopen before the next button is
		// pressed.
		lobby = Reopen();
		lobby.OnEquipBtnClick();
		Stage.Scene<equip_sceneMaker>("Equip");
		lobby = Reopen();
		lobby.OnPetBtnClick();
		Stage.Scene<pet_sceneMaker>("Pet");
		lobby = Reopen();
		lobby.OnStoreBtnClick();
		Stage.Scene<shop_sceneMaker>("Shop");
		lobby = Reopen();

		lobby.GoTutorial();
		Assert.True(Tutorial.GetInst().IsEnable());
		// The tutorial flag is set at once, but the Game scene loads later, so this waits for it.
		Stage.Until(() => Application.loadedLevelName == "Game");
	}

	[Fact]
	public void EscapeOpensTheExitPanelWhichCancelsOrQuits()
	{
		lobby_sceneMaker lobby = OpenLobby();
		Input.PressKey(KeyCode.Escape);
		// Key input is read during a frame update, so one frame is run before the panel is
		// checked.
		Engine.Frame();
		Assert.True(lobby.exitPanel.activeSelf);
		lobby.OnExitCancel();
		Assert.False(lobby.exitPanel.activeSelf);
		lobby.OnExitOk();
		Assert.True(Application.isQuitting);
	}

	[Fact]
	public void StatusBarFollowsTheValuesAndItsRefillOpensTheShop()
	{
		Stage.Web.Record.heart = 3;
		OpenLobby();
		// The record's 3000 gold is shown as "3,000".
		Assert.Equal("3,000", Status("GoldLabel"));
		Assert.Equal("50", Status("GemLabel"));
		Transform hearts = GameObject.Find("PlayerStatus").transform.FindChild("Hearts");
		// With 3 hearts, Heart3 is active and Heart4 is hidden.
		Assert.True(hearts.FindChild("Heart3").gameObject.activeSelf);
		Assert.False(hearts.FindChild("Heart4").gameObject.activeSelf);

		PlayerManager.GetInst().SetGoldReducer(500);
		// The label counts down toward 3000 − 500 = 2500 over time, so this waits up to one
		// second.
		Stage.Until(() => Status("GoldLabel") == "2,500", 1f);

		GameObject.Find("PlayerStatus").SendMessage("OnRefillHeart");
		Assert.True(ShopManager.GetInst().isRefillHeart);
		Stage.Scene<shop_sceneMaker>("Shop");
	}

	[Fact]
	public void ModeButtonLeagueAndModeGoForwardBackAndHome()
	{
		lobby_sceneMaker lobby = OpenLobby();
		// From the mode button the path is Lobby → League → Mode; Back retraces it one scene at a
		// time.
		ModeButton().SendMessage("OnClick");
		Stage.Scene<league_sceneMaker>("League").OnBaseLeagueClick();
		Stage.Scene<mode_sceneMaker>("Mode").OnBack();
		Stage.Scene<league_sceneMaker>("League").OnBack();
		lobby = Stage.Scene<lobby_sceneMaker>("Lobby");

		ModeButton().SendMessage("OnClick");
		Stage.Scene<league_sceneMaker>("League").OnBaseLeagueClick();
		Stage.Scene<mode_sceneMaker>("Mode").OnHome();
		Stage.Scene<lobby_sceneMaker>("Lobby");
		// Home jumps from Mode straight to Lobby and leaves no scene step behind, so PopSceneStep
		// returns an empty string.
		Assert.Equal(string.Empty, PlayerManager.GetInst().PopSceneStep());
	}

	// Each instant switch is read and cleared by its own scene only.
	[Fact]
	public void InstantSwitchesEachDriveTheirOwnScene()
	{
		OpenLobby();
		// This is called only so the test fails at once if the button is missing.
		ModeButton();
		AutoClick.Instance.instantGame = true;
		// The Lobby scene must ignore instantGame: after 0.1 s it is still loaded.
		Engine.Run(0.1f);
		Assert.Equal("Lobby", Application.loadedLevelName);
		AutoClick.Instance.instantGame = false;

		AutoClick.Instance.instantSocialClick = true;
		// The League scene clears instantSocialClick and moves on to Mode without any click from
		// the test.
		Stage.Scene<league_sceneMaker>("League");
		Assert.False(AutoClick.Instance.instantSocialClick);
		AutoClick.Instance.instantGame = true;
		Stage.Scene<mode_sceneMaker>("Mode");
		Assert.False(AutoClick.Instance.instantGame);
	}
}
