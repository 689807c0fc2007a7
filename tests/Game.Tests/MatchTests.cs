/*
 * Tests matching from the lobby and the Mode scene. MatchServer talks to the match server at
 * Stage.MatchPort, and each Friend opens its own TCP connection there as another player. Messages
 * on the wire are JSON framed as "length:json". Tests enter a room through the play dialog or
 * through quick start, which reaches ready_sceneMaker. They then check room membership, chat,
 * items paid at game start, full rooms, a missing server and cancelling. Dispose leaves the room
 * after every test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

// Matching from the lobby: MatchServer against the match stand-in, other players being raw clients.
public class MatchTests : IDisposable
{
	public MatchTests()
	{
		Stage.Reset();
		// This pref is set before any lobby opens, so every test starts with the same "tutorial"
		// value.
		PlayerPrefs.SetInt("tutorial", 1);
	}

	public void Dispose()
	{
		MatchServer.GetInst().ExitRoom();	// the next test finds no room of this game open
	}

	// Another player in a room, speaking the match protocol as MatchServer does.
	sealed class Friend : IDisposable
	{
		/// <summary>
		/// One connection per Friend; data holds received text that no Next call has used yet.
		/// </summary>
		readonly TcpClient tcp = new TcpClient();
		string data = string.Empty;

		public Friend(string token, string name)
		{
			// The read timeout is 5000 ms, so Next throws an IOException instead of hanging when
			// no message arrives.
			tcp.Connect("127.0.0.1", Stage.MatchPort);
			tcp.GetStream().ReadTimeout = 5000;
			// token is the room id (empty for quick start), and name is used as both ticket and
			// _id.
			Send("{\"api\":\"match\",\"ref\":{\"ticket\":\"" + name + "\",\"token\":\"" + token + "\",\"brief\":{\"_id\":\"" + name
				+ "\",\"_level\":1,\"country\":\"KR\",\"charInfo\":{\"charId\":100,\"level\":1},\"equipList\":[]}}}");
		}

		public void Send(string json)
		{
			// The prefix counts the JSON's characters, and Next reads it back the same way from
			// decoded text.
			byte[] b = Encoding.UTF8.GetBytes(json.Length + ":" + json);
			tcp.GetStream().Write(b, 0, b.Length);
		}

		// The next message with this api (others are skipped).
		public JsonNode Next(string api)
		{
			byte[] buf = new byte[8192];
			while (true)
			{
				int colon = data.IndexOf(':');
				// A frame is complete once its whole body is buffered. For example, with
				// "11:{\"api\":\"x\"}" the colon is at 2, so 2 + 1 + 11 = 14 characters are
				// needed. colon > 0 requires at least one digit.
				if (colon > 0 && data.Length >= colon + 1 + int.Parse(data.Substring(0, colon)))
				{
					int size = int.Parse(data.Substring(0, colon));
					JsonNode msg = JsonNode.Parse(data.Substring(colon + 1, size));
					data = data.Substring(colon + 1 + size);
					// A message with another api is dropped, not kept for a later call.
					if ((string)msg["api"] == api) return msg;
					continue;
				}
				int n = tcp.GetStream().Read(buf, 0, buf.Length);
				// A read of 0 bytes means the server has closed the connection.
				if (n == 0) throw new IOException("closed");
				data += Encoding.UTF8.GetString(buf, 0, n);
			}
		}

		public void Dispose()
		{
			tcp.Close();
		}
	}

	static string Notice(slobby_sceneMaker lobby)
	{
		// Child 1 of the loading panel holds the waiting notice.
		return lobby.preLoading.transform.GetChild(1).GetComponent<UILabel>().text;
	}

	static string OkText(slobby_sceneMaker lobby)
	{
		return lobby.okDialog.activeSelf ? lobby.okDialog.transform.FindChild("Dialog").FindChild("body").GetComponent<UILabel>().text : null;
	}

	static UIInput RoomInput(slobby_sceneMaker lobby)
	{
		return lobby.roomIdDialog.transform.FindChild("inputBg").FindChild("idInput").GetComponent<UIInput>();
	}

	/// <summary>
	/// Opens the play dialog, starts a world match and returns the lobby so the caller can poll it.
	/// </summary>
	static slobby_sceneMaker WorldMatch()
	{
		slobby_sceneMaker lobby = Stage.Lobby();
		lobby.Play();
		Assert.True(lobby.playDialog.activeSelf);
		lobby.PlayWorld();
		return lobby;
	}

	[Fact]
	public void WorldMatchAloneStartsTheGameWithThreeComputerPlayers()
	{
		slobby_sceneMaker lobby = WorldMatch();
		// A player who waits alone becomes room master, and the game starts with AI users in seats
		// 1 to 3.
		Stage.Until(() => Notice(lobby) == "Waiting for players... 5");
		Assert.True(UserManager.GetInst().IsRoomMaster());
		Stage.Until(() => Application.loadedLevelName == "Game");
		Assert.True(PlayerManager.GetInst().IS_SINGLE_PLAY);
		Assert.NotEmpty(MatchServer.GetInst().m_curMapName);
		Assert.Equal(4, UserManager.GetInst().GetUserCount());
		Assert.Same(UserManager.GetInst().myUser, UserManager.GetInst().GetUser(0));
		for (int i = 1; i < 4; i++)
			Assert.True(UserManager.GetInst().GetUser(i).isAI);
	}

	[Fact]
	public void FriendsMeetInTheRoomOfTheirId()
	{
		// The stored room id fills the input when the dialog opens.
		PlayerPrefs.SetString("roomId", "4711");
		slobby_sceneMaker lobby = Stage.Lobby();
		lobby.Play();
		lobby.PlayFriends();
		Assert.True(lobby.roomIdDialog.activeSelf);
		Assert.Equal("4711", RoomInput(lobby).value);

		// An empty id keeps the dialog open and starts no loading.
		RoomInput(lobby).value = string.Empty;
		lobby.OnRoomIdInputOk();
		Assert.True(lobby.roomIdDialog.activeSelf);
		Assert.False(lobby.preLoading.activeSelf);

		RoomInput(lobby).value = "friends1";
		lobby.OnRoomIdInputOk();
		ready_sceneMaker ready = Stage.Scene<ready_sceneMaker>("Ready");
		Assert.Equal("friends1", ready.roomNumberLabel.text);
		// The id that was entered is saved for next time.
		Assert.Equal("friends1", PlayerPrefs.GetString("roomId"));
		using (Friend friend = new Friend("friends1", "Mika"))
		{
			// Mika's match reply lists both users, with the player first by srl.
			JsonArray users = (JsonArray)friend.Next("res:match")["ref"]["data"]["users"];
			Assert.Equal(2, users.Count);
			Assert.Equal(PlayerManager.GetInst().GetId(), (string)users[0]["srl"]);
			Stage.Until(() => UserManager.GetInst().GetUserCount() == 2);
			Engine.Frame();
			Assert.Equal("Mika", ready.userList.GetChild(1).FindChild("userId").GetComponent<UILabel>().text);
			Assert.True(ready.startBtn.activeSelf);
		}
	}

	// Each path the Player's show prints reaches its object and makes none: the room id typed at
	// the dialog's input is the one the game sends.
	[Fact]
	public void EveryPathThePlayerShowsReachesItsObject()
	{
		Stage.Lobby();
		Stage.Say("click Play");
		Stage.Say("click PlayFriends");
		int count = Engine.Objects.Count;
		List<string> path = new List<string>();
		// "show" prints a tree: its first line is skipped, each level is indented by two spaces,
		// and the name ends at a double space. Cutting the path to the line's depth and then
		// appending the name gives each object's full path.
		foreach (string line in Stage.Say("show").Split('\n', StringSplitOptions.RemoveEmptyEntries)[1..])
		{
			int depth = (line.Length - line.TrimStart().Length) / 2;
			path.RemoveRange(depth, path.Count - depth);
			path.Add(line.Trim().Split("  ")[0]);
			Assert.NotNull(Program.Find("/" + string.Join("/", path)));
		}
		// A press on a path that does not exist only reports it; the object count afterwards
		// proves nothing was created.
		Assert.Contains("no object at", Stage.Say("press /SceneMaker/roomIdDialog/nothing"));
		Assert.Equal(count, Engine.Objects.Count);
		Stage.Say("type /SceneMaker/roomIdDialog/inputBg/idInput friends2");
		Stage.Say("click OnRoomIdInputOk");
		// The room id typed into the input is the token that MatchServer sends.
		Assert.Equal("friends2", MatchServer.GetInst().m_userToken);
	}

	// The Mode scene's quick start button, into a room of the match stand-in.
	static ready_sceneMaker QuickStart()
	{
		Stage.Lobby();
		// The Mode scene is loaded directly after login, without going through the Lobby scene.
		Application.LoadLevel("Mode");
		Stage.Scene<mode_sceneMaker>("Mode");
		GameObject.Find("/UI Root/Panel1/quickStartBtn").GetComponent<mode_quickStartBtn>().SendMessage("OnClick");
		return Stage.Scene<ready_sceneMaker>("Ready");
	}

	[Fact]
	public void QuickStartFromModeMeetsAnotherPlayerInTheReadyRoomAndStartsOneGame()
	{
		ready_sceneMaker ready = QuickStart();
		// An empty token joins the same quick start room as the player.
		using (Friend friend = new Friend("", "Mika"))
		{
			Assert.Equal(2, ((JsonArray)friend.Next("res:match")["ref"]["data"]["users"]).Count);
			Stage.Until(() => UserManager.GetInst().GetUserCount() == 2);
			ready.Play();
			Stage.Until(() => Application.loadedLevelName == "Game");
			// The start event's ref is keyed by user id and holds both players.
			JsonObject start = (JsonObject)friend.Next("evt:start")["ref"];
			Assert.True(start.ContainsKey(PlayerManager.GetInst().GetId()) && start.ContainsKey("Mika"));
			Assert.False(PlayerManager.GetInst().IS_SINGLE_PLAY);
		}
	}

	[Fact]
	public void ChatLinesShowOnBothSidesAndTheCountdownStartsAfterChatting()
	{
		ready_sceneMaker ready = QuickStart();
		using (Friend friend = new Friend("", "Mika"))
		{
			Stage.Until(() => UserManager.GetInst().GetUserCount() == 2);
			ready.OpenChat();
			// Finish submits "hello" as the keyboard's text, and the next frame lets the ready
			// scene send it.
			TouchScreenKeyboard.Finish("hello");
			Engine.Frame();
			Assert.Equal("hello", (string)friend.Next("evt:bc")["ref"]["data"]["chat"]);
			// Mika's chat comes back from the server and is shown as "Mika : hi", one line below
			// the player's own.
			friend.Send("{\"api\":\"bc\",\"ref\":{\"chat\":\"hi\"}}");
			Stage.Until(() => ready.chatGrid.GetChildList()[3].GetComponent<UILabel>().text == "Mika : hi");
			Assert.Equal("Player : hello", ready.chatGrid.GetChildList()[2].GetComponent<UILabel>().text);
			ready.Play();
			// After Play, the wait countdown has reached 4 within 3 s.
			Stage.Until(() => ready.loadingPanel.transform.GetChild(1).GetComponent<UILabel>().text == "Waiting for players... 4", 3);
		}
	}

	[Fact]
	public void ReadyItemsWithinTheGoldAreChosenAndPaidAsTheGameStarts()
	{
		// With 500 gold, item200 can be afforded but item600 on top of it cannot.
		Stage.Web.Record.gold = 500;
		ready_sceneMaker ready = QuickStart();
		// Leaving the room lets go of the gold held for a chosen item.
		GameObject.Find("/UI Root/items/item200").SendMessage("OnClick");
		ready.OnBack();
		Assert.Equal("500", Stage.Scene<slobby_sceneMaker>("SLobby").userGold.text);
		ready = QuickStart();
		using (Friend friend = new Friend("", "Mika"))
		{
			Stage.Until(() => UserManager.GetInst().GetUserCount() == 2);
			GameObject hp10 = GameObject.Find("/UI Root/items/item200"), hp10Special = GameObject.Find("/UI Root/items/item600");
			hp10.SendMessage("OnClick");
			Assert.Contains("item200  (on)", Stage.Say("show"));
			hp10Special.SendMessage("OnClick");
			Engine.Frame();
			// The gold label shows 500 − 300 held for item200. item600 is refused, so its toggle
			// stays off and the Korean notice is shown.
			Assert.Equal("200", GameObject.Find("/PlayerStatus/GoldLabel").GetComponent<UILabel>().text);
			Assert.False(hp10Special.GetComponent<UIToggle>().value);
			Assert.Equal("골드가 부족합니다.", ready.okPanel.transform.FindChild("Dialog").FindChild("noticeLabel").GetComponent<UILabel>().text);
			ready.Play();
			// Compared to two decimal places: the unit's maximum HP of 55 includes item200.
			Assert.Equal(55, Stage.Scene<game_sceneMaker>("Game").myUnit.GetHpMax(), 2);
			// The gold is actually paid when the game starts, both in the record and in the game.
			Assert.Equal(200, Stage.Web.Record.gold);
			Assert.Equal(200, PlayerManager.GetInst().GetGold());
		}
	}

	// A match server's message whose bytes come in two receives, split inside a Korean character.
	[Fact]
	public void AMessageSplitInsideACharacterIsReadWhole()
	{
		Stage.Lobby();
		// Port 0 lets the system pick a free port, which Connect then reads back from the
		// listener.
		TcpListener host = new TcpListener(IPAddress.Loopback, 0);
		host.Start();
		MatchServer.GetInst().Connect("127.0.0.1", ((IPEndPoint)host.LocalEndpoint).Port);
		using (Socket server = host.AcceptSocket())
		{
			Stage.Until(() => !MatchServer.GetInst().m_isDisconnected);
			string json = "{\"api\":\"evt:chat\",\"ref\":{\"userId\":\"Mika\",\"type\":0,\"ref\":\"안녕\"}}";
			byte[] frame = Encoding.UTF8.GetBytes(json.Length + ":" + json);
			int cut = frame.Length - 5;	// after the first two of 녕's three bytes
			server.Send(frame, cut, SocketFlags.None);
			// The pause lets the client receive and hold the first part before the rest arrives.
			Stage.Say("wait 0.2");
			server.Send(frame[cut..]);
			// The Say output includes the message that was read, whole.
			Assert.Contains("\"ref\":\"안녕\"", Stage.Say("wait 0.2"));
		}
		host.Stop();
	}

	[Fact]
	public void AFifthPlayerGetsTheFullRoomMessage()
	{
		Friend[] four = new Friend[4];
		try
		{
			for (int i = 0; i < 4; i++)
			{
				// Each of the four waits for its own res:match reply, so the room is full before
				// the player tries to join.
				four[i] = new Friend("full1", "F" + i);
				four[i].Next("res:match");
			}
			slobby_sceneMaker lobby = Stage.Lobby();
			lobby.Play();
			lobby.PlayFriends();
			RoomInput(lobby).value = "full1";
			lobby.OnRoomIdInputOk();
			Stage.Until(() => OkText(lobby) != null);
			Assert.Equal("The room is full.", OkText(lobby));
			Assert.False(lobby.preLoading.activeSelf);
			// The game stays in SLobby 1.5 s after the refusal.
			Engine.Run(1.5f);
			Assert.Equal("SLobby", Application.loadedLevelName);
		}
		finally
		{
			foreach (Friend f in four)
				f?.Dispose();
		}
	}

	[Fact]
	public void WithNoMatchServerTheLobbyShowsItsError()
	{
		// With the match server stopped, the connection fails; finally starts it again for later
		// tests.
		Stage.Match.Stop();
		try
		{
			slobby_sceneMaker lobby = WorldMatch();
			Stage.Until(() => OkText(lobby) != null);
			Assert.Equal("Connect Failed. - RoomServer", OkText(lobby));
			Assert.False(lobby.preLoading.activeSelf);
		}
		finally
		{
			Stage.Match.Start();
		}
	}

	[Fact]
	public void EscapeWhileMatchingCancelsIt()
	{
		slobby_sceneMaker lobby = WorldMatch();
		Stage.Until(() => Notice(lobby) == "Waiting for players... 5");
		// Two frames let the escape cancel the match; it does not open the exit dialog.
		Input.PressKey(KeyCode.Escape);
		Engine.Frame();
		Engine.Frame();
		Assert.False(lobby.preLoading.activeSelf);
		Assert.False(lobby.exitDialog.activeSelf);
		Stage.Until(() => MatchServer.GetInst().m_isDisconnected);
		string notice = Notice(lobby);
		// The notice no longer changes once the match is cancelled, and the lobby stays loaded.
		Engine.Run(1.5f);
		Assert.Equal(notice, Notice(lobby));
		Assert.Equal("SLobby", Application.loadedLevelName);
	}
}
