using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using UnityEngine;
using Xunit;

// The match (step 6): the Game scene, reached as the lobby's PlayWorld reaches it (room/match, the
// match stand-in on loopback), the lobby's waiting count starting it on the map it picks (map_01).
public class GameTests : IDisposable
{
	public GameTests()
	{
		Stage.Reset();
	}

	public void Dispose()
	{
		MatchServer.GetInst().ExitRoom();
	}

	// Through the lobby's PlayWorld into a room on the match stand-in; the room master's wait ends in
	// the start: alone it is single play (the client makes its own ticks), else the server ticks.
	static game_sceneMaker StartMatch(OtherPlayer other = null)
	{
		PlayerPrefs.SetInt("tutorial", 1);
		slobby_sceneMaker lobby = Stage.Lobby();
		lobby.Play();
		lobby.PlayWorld();
		Stage.Until(() => MatchServer.GetInst().GetStep() == (int)ServerStep.READY);
		if (other != null)
		{
			other.Join();
			Stage.Until(() => UserManager.GetInst().GetUserCount() == 2);
		}
		// Back before the first tick: the units still stand where Start put them.
		Stage.Until(() => Application.loadedLevelName == "Game", 15);
		Engine.Frame();
		return Stage.Maker<game_sceneMaker>();
	}

	// A second player on the match server, speaking its frames ("N:json") over a plain socket.
	class OtherPlayer : IDisposable
	{
		TcpClient tcp;

		public void Join()
		{
			tcp = new TcpClient("127.0.0.1", Stage.MatchPort);
			Send("{\"api\":\"match\",\"ref\":{\"ticket\":\"other\",\"brief\":{\"_id\":\"Other\",\"_level\":1,\"country\":\"KR\",\"charInfo\":{\"charId\":102,\"level\":1},\"equipList\":[]}}}");
			Send("{\"api\":\"standby\"}");
		}

		public void Share(Vector3 pos, float dx, float dy)
		{
			Send(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{{\"api\":\"sync\",\"ref\":{{\"share\":{{\"skill1\":false,\"skill2\":false,\"itemUse\":false,\"pos\":[{0},{1}],\"dir\":[{2},{3}]}}}}}}", pos.x, pos.y, dx, dy));
		}

		void Send(string json)
		{
			byte[] frame = Encoding.UTF8.GetBytes(json.Length + ":" + json);
			tcp.GetStream().Write(frame, 0, frame.Length);
		}

		public void Dispose()
		{
			if (tcp != null)
				tcp.Close();
		}
	}

	// The computer players stand still (as the tutorial holds its own).
	static List<Unit> Bots(game_sceneMaker game)
	{
		List<Unit> bots = new List<Unit>();
		foreach (GameObject g in game.units)
		{
			ComUnit bot = g.GetComponent<Unit>() as ComUnit;
			if (bot != null)
			{
				bot.isAIThink = false;
				bots.Add(bot);
			}
		}
		return bots;
	}

	static Vector3 Tile(int x, int y)
	{
		Vector2 p = MapManager.GetInst().GetTileCenterPos(x, y);
		return new Vector3(p.x, p.y, 0f);
	}

	// Puts the unit on the tile and lets the next ticks find it there.
	static void StandOn(Unit unit, int x, int y, float seconds = 0.4f)
	{
		unit.SetPosition(Tile(x, y));
		Engine.Run(seconds);
	}

	static string Label(string path)
	{
		return GameObject.Find(path).GetComponent<UILabel>().text;
	}

	static Unit Tagger()
	{
		Stage.Until(() => MapManager.GetInst().tagger != null, 8);
		return MapManager.GetInst().tagger.unit;
	}

	[Fact]
	public void MatchStartsOnTheStartTilesAndTicksMoveTheUnits()
	{
		using (OtherPlayer other = new OtherPlayer())
		{
			game_sceneMaker game = StartMatch(other);
			Assert.Equal(4, game.units.Count);
			HashSet<Vector2> starts = new HashSet<Vector2>();
			for (int i = 0; i < 4; i++)
			{
				User user = UserManager.GetInst().GetUser(i);
				Assert.Same(user.unit.gameObject, game.units[i]);
				Assert.Equal(i > 1, user.unit is ComUnit);
				Vector2 start = MapManager.GetInst().GetStartPos(user.index);
				Assert.Equal(start, (Vector2)user.unit.transform.localPosition);
				starts.Add(start);
				Assert.Equal(user.id, game.gameUIIDNames[i].text);
				Assert.StartsWith("game_flag_", game.gameUIIDNames[i].transform.parent.FindChild("country").GetComponent<UISprite>().spriteName);
				Assert.Same(game.gameUIHPBars[i], user.unit.listHpBar);
			}
			Assert.Equal(4, starts.Count);
			Unit me = game.myUnit;
			Unit others = UserManager.GetInst().GetUser("other").unit;
			Assert.Same(UserManager.GetInst().myUser.unit, me);
			Assert.Same(me.transform, GameObject.Find("/tk2dCamera").GetComponent<tk2dTileMapDemoFollowCam>().focusPoint);
			// The other player's share puts its unit where it says; the own unit, put above the wall
			// (rows 9 and 10, columns 6 to 13), goes down by the stick until the wall stops it.
			other.Share(Tile(6, 8), 0f, 0f);
			me.SetPosition(Tile(9, 15));
			Vector3 from = me.transform.localPosition;
			CNJoystick.Feed(0f, -1f);
			try
			{
				Stage.Until(() => game.countDown.spriteName == "game_count1", 5);
				Unit tagger = Tagger();
				Assert.True(game.countDown == null);
				Assert.True(tagger.IsTagger() && tagger.isStunned);
			}
			finally
			{
				CNJoystick.Feed(0f, 0f);
			}
			Assert.Equal(Tile(6, 8), others.netPos);
			int x, y;
			MapManager.GetInst().GetIsoTilePos(me.netPos, out x, out y);
			Assert.Equal(11, y);
			Assert.InRange(Mathf.Abs(me.netPos.y - from.y), 1.3f, 2.5f);
			Assert.Equal(from.x, me.netPos.x, 2);
			foreach (Unit bot in game.units.ConvertAll(g => g.GetComponent<Unit>()))
				if (bot is ComUnit)
					Assert.NotEqual(MapManager.GetInst().GetStartPos(bot.user.index), (Vector2)bot.netPos);
		}
	}

	[Fact]
	public void AfterTheOtherPlayerDropsHpDrainsAtOneASecond()
	{
		using (OtherPlayer other = new OtherPlayer())
		{
			Bots(StartMatch(other));
			Tagger();
		}
		Stage.Until(() => PlayerManager.GetInst().IS_SINGLE_PLAY, 2);
		Unit tagger = Tagger();
		float hp = tagger.GetHp();
		Engine.Run(3f);
		Assert.InRange(hp - tagger.GetHp(), 2.5f, 3.5f);
	}

	[Fact]
	public void TaggerTouchingAUnitPassesTheTagWithTheNotice()
	{
		game_sceneMaker game = StartMatch();
		List<Unit> bots = Bots(game);
		Unit tagger = Tagger();
		Stage.Until(() => !tagger.isStunned, 5);
		Unit runner = tagger == game.myUnit ? bots[0] : game.myUnit;
		runner.SetPosition(tagger.netPos + new Vector3(0.2f, 0f, 0f));
		Stage.Until(() => MapManager.GetInst().tagger == runner.user, 2);
		Assert.Equal(1, runner.tagReason);
		Assert.True(runner.isStunned);
		Assert.False(tagger.IsTagger());
		Stage.Until(() => game.boardNotice_lb.enabled, 2);
		Assert.Equal(LanguageManager.GetInst().GetText("TAGGERNOTICE"), game.boardNotice_lb.text);
		Assert.Equal(runner.user.id, game.boardNotice.transform.GetChild(1).GetComponent<UILabel>().text);
	}

	[Fact]
	public void ChangeTaggerCanPickTheLastUnit()
	{
		game_sceneMaker game = StartMatch();
		Bots(game);
		Unit last = game.units[3].GetComponent<Unit>();
		for (int i = 0; i < 30 && !last.IsTagger(); i++)
			game.ChangeTagger(Tagger(), false);
		Assert.True(last.IsTagger());
	}

	[Fact]
	public void MapObjectsActOnTheUnitsOnThem()
	{
		game_sceneMaker game = StartMatch();
		List<Unit> bots = Bots(game);
		Unit me = game.myUnit;
		tk2dTileMap map = MapManager.GetInst().tileMap;
		Func<string, int, GameObject> obj = (name, n) => map.transform.GetChild(n).name == name ? map.transform.GetChild(n).gameObject : null;

		// The SP pickup shows after 3.5 s and adds 6 SP; the SP trap takes 5, the other trap 20 HP.
		GameObject sp = obj("sp", 0);
		Stage.Until(() => sp.activeSelf, 6);
		StandOn(me, 9, 4);
		Assert.False(sp.activeSelf);
		Assert.Equal("6 / 60", Label("/UI Root/Panel1/Status/spBar/Label"));
		StandOn(me, 7, 31);
		Assert.Equal("1 / 60", Label("/UI Root/Panel1/Status/spBar/Label"));
		float hp = me.GetHp();
		StandOn(me, 12, 16);
		Assert.InRange(hp - me.GetHp(), 20f, 21f);

		// The item box opens after a second on it and gives its buff.
		ItemBox_obj box = obj("Box", 6).GetComponent<ItemBox_obj>();
		Stage.Until(box.IsEnable, 2);
		me.SetPosition(Tile(6, 13));
		Stage.Until(() => me.GetBuffList().Exists(b => b.GetType() == Buff.BuffType.HPPlus_S || b.GetType() == Buff.BuffType.SPPlus_S), 3);
		Assert.False(box.IsEnable());

		// A warp takes a key and moves the unit to the other warp.
		me.AddBuff(new Buff(me, Buff.BuffType.Key));
		StandOn(me, 1, 6);
		Assert.Equal(Tile(18, 41).x, me.netPos.x, 2);
		Assert.Equal(Tile(18, 41).y, me.netPos.y, 2);
		Assert.False(me.RemoveKey());

		// A unit in the bush is hidden from those outside it, seen by those inside.
		Unit other = bots[0];
		StandOn(other, 9, 30);
		Assert.Equal(1, other.bushId);
		Assert.False(other.characterObj.renderer.enabled);
		StandOn(me, 10, 30);
		Assert.True(other.characterObj.renderer.enabled);
		StandOn(me, 8, 28);
		Assert.Equal(0, me.bushId);
		Assert.False(other.characterObj.renderer.enabled);
	}

	[Fact]
	public void DashAndTheItemButtonActThroughTheUnit()
	{
		game_sceneMaker game = StartMatch();
		// With no item held the item button does nothing; the special skill's press is only sent.
		Assert.Equal("", Stage.Say("click game_itemUseBtn /UI Root/Panel1/itemUseBtn") + Stage.Say("click game_specialSkillBtn /UI Root/Panel1/specialSkillBtn"));
		List<Unit> bots = Bots(game);
		Unit me = game.myUnit;
		Tagger();
		Stage.Until(() => !me.isStunned, 5);
		StandOn(me, 0, 1);
		me.AddBuff(new Buff(me, Buff.BuffType.SPPlus_S));
		Stage.Until(() => Label("/UI Root/Panel1/Status/spBar/Label") == "60 / 60", 2);

		// The dash button held while moving drains SP, 30 over a second of the game's ticks, and goes
		// faster than a walk (2 a second, 2.2 for the tagger) in that second.
		float x = me.netPos.x;
		game.skillButton.SendMessage("OnPress", true);
		CNJoystick.Feed(1f, 0f);
		try
		{
			Stage.Until(() => int.Parse(Label("/UI Root/Panel1/Status/spBar/Label").Split(' ')[0]) <= 30, 3);
		}
		finally
		{
			CNJoystick.Feed(0f, 0f);
			game.skillButton.SendMessage("OnPress", false);
		}
		Assert.InRange(me.netPos.x - x, 2.5f, 3.4f);

		// A held net, thrown with the item button the way the unit last went, slows whom it hits.
		me.EatItem(new Buff(me, Buff.BuffType.NetAttack));
		UISprite itemImg = GameObject.Find("/UI Root/Panel1/itemUseBtn/itemImg").GetComponent<UISprite>();
		Assert.True(itemImg.enabled);
		Assert.Equal("aitem_net_icon", itemImg.spriteName);
		Unit target = bots[0];
		target.SetPosition(me.netPos + new Vector3(2f, 0f, 0f));
		Engine.Run(0.3f);
		GameObject.Find("/UI Root/Panel1/itemUseBtn").GetComponent<game_itemUseBtn>().SendMessage("OnClick");
		Stage.Until(() => target.IsOnBuff(Buff.BuffType.NetAttackSlow), 2);
		Assert.False(itemImg.enabled);
		Assert.False(me.IsOnBuff(Buff.BuffType.NetAttackSlow));
	}

	[Fact]
	public void TheRandomReadyItemCanGiveAcceleration()
	{
		game_sceneMaker game = StartMatch();
		UISprite itemImg = GameObject.Find("/UI Root/Panel1/itemUseBtn/itemImg").GetComponent<UISprite>();
		for (int i = 0; i < 60 && itemImg.spriteName != "aitem_speed_icon"; i++)
			ReadyItemManager.GetInst().GetReadyItem(100).Active(game.myUnit);
		Assert.Equal("aitem_speed_icon", itemImg.spriteName);
	}

	[Fact]
	public void AnEquippedSkillShowsItsEffectOnTheUnit()
	{
		// The lion has an equipment slot; the cap in it raises the HP.
		Stage.Web.Record.characters[101] = 1;
		Stage.Web.Record.mountCharacterCsvId = 101;
		Stage.Web.Record.mountEquips[0] = "e1";
		game_sceneMaker game = StartMatch();
		Engine.Run(0.2f);
		Unit me = game.myUnit;
		game_equipEffect effect = me.transform.FindChild("equipEffect").GetComponent<game_equipEffect>();
		Assert.Equal("equipment_item_1", effect.m_spEquipImg.spriteName);
		Assert.True(me.GetHpMax() > 50f);
		Stage.Until(() => !effect.gameObject.activeSelf, 2);
	}

	[Fact]
	public void ComputerPlayersChaseWhenTagger()
	{
		game_sceneMaker game = StartMatch();
		Unit me = game.myUnit;
		Unit tagger = Tagger();
		if (tagger == me)
		{
			// The own unit hands the tag to a computer player put on it.
			Stage.Until(() => !me.isStunned, 5);
			tagger = game.units[1].GetComponent<Unit>();
			tagger.SetPosition(me.netPos);
			Stage.Until(() => tagger.IsTagger(), 2);
		}
		Assert.IsType<ComUnit>(tagger);
		// The computer tagger, once its stun is over, finds a path to the nearest unit (the own
		// one, standing still four rows off) and tags it.
		tagger.SetPosition(Tile(6, 6));
		me.SetPosition(Tile(6, 2));
		Stage.Until(() => !tagger.IsTagger(), 8);
		Unit tagged = MapManager.GetInst().tagger.unit;
		Assert.InRange(Vector3.Distance(tagger.netPos, tagged.netPos), 0f, 0.5f);
		Assert.NotEqual(Tile(6, 6), tagger.netPos);
	}

	static Transform Result(game_sceneMaker game, string name)
	{
		return game.resultObjects.transform.FindChild("resultBg").FindChild(name);
	}

	[Fact]
	public void LastUnitStandingWinsAndTheRewardReachesTheLobby()
	{
		game_sceneMaker game = StartMatch();
		List<Unit> bots = Bots(game);
		Engine.Run(0.3f);
		foreach (Unit bot in bots)
		{
			bot.OffsetHp(-100f);
			Stage.Until(() => bot.isDead, 1);
		}
		Assert.Equal(new[] { 1, 4, 3, 2 }, game.units.ConvertAll(g => g.GetComponent<Unit>().user.rank).ToArray());
		Assert.True(game.isObserverMode);
		Stage.Until(() => Result(game, "rankImg").GetComponent<UISprite>().spriteName == "lobby_medal1", 5);
		Assert.Equal("result_win", Result(game, "resultSpr").GetComponent<UISprite>().spriteName);
		Assert.Equal(LanguageManager.GetInst().GetText("SURVIVALCOUNT_WIN", "1"), Result(game, "winCnt").GetComponent<UILabel>().text);
		Assert.Equal("300", Result(game, "DataGrid").FindChild("rank").FindChild("number").GetComponent<UILabel>().text);
		Assert.False(string.IsNullOrEmpty(MatchServer.GetInst().m_matchResultSrl));
		Assert.True(Result(game, "Facebook").gameObject.activeSelf);
		game.ScoreBtn();
		Assert.True(game.resultObjects.gameObject.activeSelf);
		Assert.Equal(1.5f, GameObject.Find("/GUI Camera").GetComponent<Camera>().depth);
		game.ResultOkBtn();
		slobby_sceneMaker lobby = Stage.Scene<slobby_sceneMaker>("SLobby");
		Stage.Until(() => lobby.rewardGoldBox.activeSelf, 2);
		Assert.Equal("300", lobby.goldResult.transform.GetChild(0).GetComponent<UILabel>().text);
		Assert.Equal("lobby_medal1", lobby.rewardGoldBox.transform.FindChild("rankIcon").GetComponent<UISprite>().spriteName);
		Assert.Equal(3300, Stage.Web.Record.gold);
		Assert.Equal(1, Stage.Web.Record.victoryCnt);
	}

	[Fact]
	public void OwnUnitOutFirstRanksLastAndExitLeaves()
	{
		game_sceneMaker game = StartMatch();
		Bots(game);
		Engine.Run(0.3f);
		game.myUnit.OffsetHp(-100f);
		Stage.Until(() => game.myUnit.isDead, 1);
		Assert.Equal(4, game.myUnit.user.rank);
		Assert.False(game.isObserverMode);
		Stage.Until(() => Result(game, "rankImg").GetComponent<UISprite>().spriteName == "lobby_medal4", 5);
		Assert.Equal("result_lose", Result(game, "resultSpr").GetComponent<UISprite>().spriteName);
		Assert.False(Result(game, "Facebook").gameObject.activeSelf);
		game.ResultOkBtn();
		Assert.False(game.resultObjects.gameObject.activeSelf);
		Assert.True(game.continueEndPanel.activeSelf);
		game.ExitBtn();
		slobby_sceneMaker lobby = Stage.Scene<slobby_sceneMaker>("SLobby");
		Stage.Until(() => lobby.rewardGoldBox.activeSelf, 2);
		Assert.Equal("lobby_medal4", lobby.rewardGoldBox.transform.FindChild("rankIcon").GetComponent<UISprite>().spriteName);
		Assert.Equal(1, Stage.Web.Record.loseCnt);
	}
}
