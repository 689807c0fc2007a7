using System;
using System.Reflection;
using UnityEngine;
using Xunit;

// The tutorial (step 7): SLobby's Play while PlayerPrefs "tutorial" is 0 runs Tutorial on tuto_map
// against one computer player; its steps go on by a touch, a delay or a game event, and its end pays
// the once-reward and goes back to the lobby.
public class TutorialTests
{
	public TutorialTests()
	{
		Stage.Reset();
	}

	static int Step()
	{
		return (int)typeof(Tutorial).GetField("curStep", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Tutorial.GetInst());
	}

	static string Text(int step)
	{
		return LanguageManager.GetInst().GetText("TUTORIALTEXT_" + step);
	}

	static string Notice(game_sceneMaker game)
	{
		Transform bg = game._tutorialNoticeUI.transform.FindChild("noticeBg");
		return bg.gameObject.activeSelf ? bg.FindChild("Label").GetComponent<UILabel>().text : null;
	}

	static bool Shown(game_sceneMaker game, string name)
	{
		return game._tutorialNoticeUI.transform.FindChild(name).gameObject.activeSelf;
	}

	static void Touch(game_sceneMaker game, int step)
	{
		game.TuturialNextStepTouch();
		Assert.Equal(step, Step());
	}

	static void Until(int step, float seconds)
	{
		Stage.Until(() => Step() == step, seconds);
	}

	static Vector3 Tile(int x, int y)
	{
		Vector2 p = MapManager.GetInst().GetTileCenterPos(x, y);
		return new Vector3(p.x, p.y, 0f);
	}

	static bool At(Unit unit, int x, int y)
	{
		return At(unit.netPos, x, y);
	}

	static bool At(Vector3 pos, int x, int y)
	{
		int ux, uy;
		MapManager.GetInst().GetIsoTilePos(pos, out ux, out uy);
		return ux == x && uy == y;
	}

	// Onto the tile from two rows below (off any checkpoint), as a walk there would come.
	static void On(Unit unit, int x, int y)
	{
		unit.SetPosition(Tile(x, y - 2));
		Engine.Run(0.3f);
		unit.SetPosition(Tile(x, y));
		Engine.Run(0.4f);
	}

	static int Count(string name)
	{
		int n = 0;
		foreach (GameObject g in Engine.Objects)
			if (g.name == name && g.activeInHierarchy)
				n++;
		return n;
	}

	// The net thrown with the item button the way the stick turned the unit.
	static void Throw(Unit me, Vector3 toward)
	{
		Vector3 d = (toward - me.netPos).normalized;
		CNJoystick.Feed(d.x, d.y);
		Engine.Run(0.3f);
		CNJoystick.Feed(0f, 0f);
		GameObject.Find("/UI Root/Panel1/itemUseBtn").GetComponent<game_itemUseBtn>().SendMessage("OnClick");
	}

	[Fact]
	public void PlayWithTheFlagUnsetStartsTheTutorialAgainstOneComputerPlayer()
	{
		slobby_sceneMaker lobby = Stage.Lobby();
		lobby.Play();
		// The start Tutorial builds: the match on its own (no socket), the map's fixed seed drawn first.
		Assert.True(Tutorial.GetInst().IsEnable());
		Assert.Equal((int)ServerStep.IN_GAME, MatchServer.GetInst().GetStep());
		Assert.False(lobby.playDialog.activeSelf);
		game_sceneMaker game = Stage.Scene<game_sceneMaker>("Game");

		Assert.StartsWith("tuto_map", MapManager.GetInst().tileMap.name);
		Assert.Equal(2, game.units.Count);
		User me = UserManager.GetInst().GetUser(0);
		User ai = UserManager.GetInst().GetUser(1);
		Assert.Same(UserManager.GetInst().myUser, me);
		Assert.Equal(PlayerManager.GetInst().GetId(), me.m_srl);
		Assert.Same(me.unit, game.myUnit);
		Assert.Equal((Vector2)MapManager.GetInst().GetStartPos(3), (Vector2)game.myUnit.transform.localPosition);
		Assert.True(ai.isAI);
		Assert.Equal("[AI]Doom", ai.id);
		Assert.False(Assert.IsType<ComUnit>(ai.unit).isAIThink);
		Assert.Equal("[AI]Doom", game.gameUIIDNames[1].text);
		Assert.NotNull(GameObject.Find("/TutorialSceneMaker").GetComponent<game_tutorialMaker>());

		// The first notice, with the own unit held where it stands.
		Assert.Equal(0, Step());
		Assert.Equal(Text(0), Notice(game));
		Assert.False(game.popupGuideR.gameObject.activeSelf);
		Vector3 at = game.myUnit.transform.localPosition;
		CNJoystick.Feed(1f, 0f);
		Engine.Run(0.4f);
		CNJoystick.Feed(0f, 0f);
		Assert.Equal(at, game.myUnit.transform.localPosition);
	}

	[Fact]
	public void TheTutorialRunsFromPlayThroughItsStepsBackToTheLobby()
	{
		slobby_sceneMaker lobby = Stage.Lobby();
		lobby.Play();
		game_sceneMaker game = Stage.Scene<game_sceneMaker>("Game");
		Unit me = game.myUnit;
		Unit ai = game.units[1].GetComponent<Unit>();
		game_tutorialMaker markers = GameObject.Find("/TutorialSceneMaker").GetComponent<game_tutorialMaker>();

		// Touches, then the step delays: 30 waits 3.5 s, 41 waits 2 s, 90 waits 4 s while the
		// computer player comes and the own unit shows an exclamation mark.
		Touch(game, 1);
		Touch(game, 2);
		Touch(game, 3);
		Touch(game, 10);
		Assert.True(game.popupTouch.activeSelf);
		Touch(game, 20);
		Assert.Equal(Text(20), Notice(game));
		Touch(game, 30);
		Assert.Null(Notice(game));
		Assert.True(game.popupGuideR.gameObject.activeSelf);
		Engine.Run(3f);
		Assert.Equal(30, Step());
		Until(40, 1f);
		Touch(game, 41);
		Until(50, 2.5f);
		Touch(game, 60);
		Touch(game, 80);
		Assert.Same(me.user, MapManager.GetInst().tagger);
		Touch(game, 90);
		Assert.NotNull(me.transform.FindChild("exclamationMark(Clone)"));
		Until(110, 4.5f);
		Assert.Equal(Text(110), Notice(game));

		// The arrow stands on checkpoint 1; reaching it goes on, and arrows point at the six SP.
		GameObject arrow = Assert.Single(markers.groundArrows);
		Vector3 cp1 = (Tile(10, 12) + Tile(11, 12) + Tile(10, 13)) / 3f;
		Assert.Equal(cp1.x, arrow.transform.localPosition.x, 2);
		Touch(game, 120);
		Assert.True(Shown(game, "joysticGuider"));
		On(me, 10, 12);
		Assert.Equal(130, Step());
		Assert.True(At(ai, 13, 16));
		Assert.Empty(markers.groundArrows);
		Assert.Equal(6, markers.objArrows.Count);
		Assert.Equal(6, Count("spArrow(Clone)"));
		Touch(game, 135);
		Until(140, 2.5f);
		Touch(game, 150);
		Touch(game, 160);
		int[][] sp = { new[] { 3, 16 }, new[] { 5, 16 }, new[] { 3, 18 }, new[] { 5, 18 }, new[] { 4, 20 }, new[] { 6, 20 } };
		for (int i = 0; i < 6; i++)
		{
			Assert.Equal(160, Step());
			On(me, sp[i][0], sp[i][1]);
		}
		Assert.Equal(170, Step());

		// Checkpoint 2, then the item box (open after a second on it).
		Touch(game, 180);
		On(me, 12, 14);
		Assert.Equal(190, Step());
		Touch(game, 200);
		On(me, 13, 12);
		Until(210, 2f);
		Assert.True(me.IsOnBuff(Buff.BuffType.HPPlus_S));
		Touch(game, 220);
		Touch(game, 230);

		// A checkpoint out of turn pushes the unit back a tile and shows the step's hint, holding it
		// there; a touch only takes the hint away.
		On(me, 12, 14);
		Assert.True(At(me.transform.localPosition, 12, 13));
		Assert.Equal(Text(230), Notice(game));
		Assert.True(Shown(game, "touchIcon"));
		Vector3 held = me.transform.localPosition;
		CNJoystick.Feed(0f, 1f);
		Engine.Run(0.3f);
		CNJoystick.Feed(0f, 0f);
		Assert.Equal(held, me.transform.localPosition);
		Touch(game, 230);
		Assert.Null(Notice(game));

		// Out of HP, the tutorial brings the unit back with 25 after 2 s; a touch goes on playing.
		me.OffsetHp(-me.GetHp());
		Stage.Until(() => me.GetHp() == 25f, 3f);
		Assert.False(me.isDead);
		Assert.Equal(LanguageManager.GetInst().GetText("TUTORIAL_DIE"), Notice(game));
		Touch(game, 230);

		// Checkpoint 3; the computer player opens the curse box.
		On(me, 16, 20);
		Assert.Equal(240, Step());
		Touch(game, 250);
		Until(260, 4f);
		Assert.True(At(ai, 14, 18));
		Touch(game, 270);
		Touch(game, 280);
		Until(290, 1.5f);
		Touch(game, 300);

		// Checkpoint 4 once the (unseen) computer player stands by the box that gives the net.
		Stage.Until(() => At(ai, 16, 32), 6f);
		Assert.True(ai.IsOnBuff(Buff.BuffType.Transparent));
		On(me, 19, 26);
		Assert.Equal(310, Step());
		Touch(game, 320);
		On(me, 18, 30);
		Until(330, 2f);
		Touch(game, 340);
		Touch(game, 350);
		Until(360, 2.5f);
		Assert.False(ai.IsOnBuff(Buff.BuffType.Transparent));
		Touch(game, 370);
		Touch(game, 380);

		// A net thrown away from the computer player misses: a new net, and 380 again; one thrown
		// at it hits.
		Throw(me, me.netPos - (ai.netPos - me.netPos));
		Until(390, 2f);
		Assert.Equal(Text(390), Notice(game));
		Touch(game, 380);
		Throw(me, ai.netPos);
		Until(400, 2f);
		Assert.True(ai.IsOnBuff(Buff.BuffType.NetAttackSlow));

		// Tagging the computer player.
		Touch(game, 420);
		me.SetPosition(ai.netPos + new Vector3(0.2f, 0f, 0f));
		Until(430, 2f);
		Assert.Same(ai.user, MapManager.GetInst().tagger);

		// Checkpoint 6, the box shown again (at 480) after its first touch, checkpoint 7, the bush.
		Touch(game, 440);
		On(me, 16, 46);
		Assert.Equal(450, Step());
		Touch(game, 460);
		On(me, 10, 48);
		Assert.Equal(470, Step());
		Until(490, 5f);
		Touch(game, 500);
		On(me, 12, 44);
		Assert.Equal(510, Step());
		Touch(game, 520);
		On(me, 8, 42);
		Assert.Equal(530, Step());
		Touch(game, 540);

		// The computer tagger runs out of HP: the result, a win.
		Until(550, 30f);
		Assert.True(ai.isDead);
		Touch(game, 560);
		Transform result = game.resultObjects.transform.FindChild("resultBg");
		Stage.Until(() => game.resultObjects.gameObject.activeSelf && result.FindChild("resultSpr").GetComponent<UISprite>().spriteName == "result_win", 3f);
		Assert.False(result.FindChild("Facebook").gameObject.activeSelf);

		// Its OK: the once-reward, the flag, the lobby; Play now opens the play dialog.
		game.ResultOkBtn();
		lobby = Stage.Scene<slobby_sceneMaker>("SLobby");
		Assert.False(Tutorial.GetInst().IsEnable());
		Assert.Equal(1, PlayerPrefs.GetInt("tutorial", 0));
		Assert.Contains(1, Stage.Web.Record.onceRewards);
		Assert.Equal(3500, Stage.Web.Record.gold);
		Stage.Until(() => lobby.rewardGoldBox.activeSelf, 2f);
		Assert.Equal("500", lobby.goldResult.transform.GetChild(0).GetComponent<UILabel>().text);
		lobby.Play();
		Assert.True(lobby.playDialog.activeSelf);
		Assert.Equal("SLobby", Application.loadedLevelName);
	}
}
