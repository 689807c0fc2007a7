/*
 * Keeps one TCP connection to the match server and moves the client through its connecting, ready
 * and in-game steps. Outgoing JSON goes through Send, which frames each message as its character
 * count, a colon and the text. Incoming bytes are decoded on the socket's callback thread and
 * appended to m_data under a lock. Update runs on the main thread, takes at most one complete
 * frame from m_data per call and hands it to MsgProcess, which dispatches on the "api" field and
 * drives UserManager, MapManager and the scene objects. Flags raised on the socket thread, for a
 * failed connect or the first ping, are only acted on in Update.
 */
using UnityEngine;
using System.Threading;
using System.Collections.Generic;
using LostPolygon.System.Net.Sockets;
using LostPolygon.System.Net;
using System;
using System.Text;
using System.Net.Json;

/*
 * 매칭 서버 
 */
public class MatchServer 
{
	/// <summary>
	/// Created in the constructor and recreated by CloseSocket, so each Connect starts on a socket
	/// that has not been connected before.
	/// </summary>
	private Socket	m_socket;
	private IPEndPoint m_hostEP;

	/// <summary>
	/// Receive buffer of 1024 * 20 bytes, reused by every BeginReceive; the next receive is only
	/// started after the current chunk is decoded, so the data is never overwritten while it is
	/// being read.
	/// </summary>
	private byte[] m_recvData;
	/// <summary>
	/// The decoder keeps state, so it must see the chunks in arrival order; this holds because only
	/// one receive is outstanding at a time.
	/// </summary>
	private Decoder m_decoder = Encoding.UTF8.GetDecoder();	// keeps a character split between two receives
	private string			m_chatMsg;
	/// <summary>
	/// Compared against ServerStep values; MsgProcess accepts some message types only in a given
	/// step, e.g. evt:start only while READY and evt:sync only while IN_GAME.
	/// </summary>
	private int				m_step;		// 0 unDecide
										// 1 connect setp
										// 2	
										// 3 ready step
										// 4 In game step
	private string m_data = string.Empty; 

	/// <summary>
	/// Map name that the room master puts into the start message in SendStartMsg; this class never
	/// assigns it.
	/// </summary>
	public string			m_curMapName;
	/// <summary>
	/// Filled from the rewardSrl of a res:end reply; this class does not read it again.
	/// </summary>
	public string			m_matchResultSrl;
	/// <summary>
	/// True until OnConnected succeeds and set again by OnDisconnected; while it is true, Send
	/// drops every message without a word.
	/// </summary>
	public bool				m_isDisconnected;
	/// <summary>
	/// res:ping replies count toward the ping average only while this is true; it is cleared when
	/// the challenge count runs out.
	/// </summary>
	public bool				m_isPingTest;
	/// <summary>
	/// Replies still expected in the current ping test; it starts at 5 and goes back to 5 when a
	/// test finishes.
	/// </summary>
	public int				m_pingChallengeCount;
	/// <summary>
	/// Sent as "token" with the match request in SendMyInfo when it is not empty.
	/// </summary>
	public string			m_userToken;
	public float			gameStartTime;	// when the game's first tick went out

	/// <summary>
	/// Sum of the measured round trips in milliseconds during a ping test, then their average once
	/// five replies are in; Connect resets it to 0, and it is sent as pingSec.
	/// </summary>
	int					m_pingSec;
	/// <summary>
	/// Time.time when the last ping went out; the reply's arrival time minus this gives the round
	/// trip.
	/// </summary>
	float				m_pingSendTime;
	/// <summary>
	/// Set by OnConnected on the socket thread and consumed by Update, which sends the first ping
	/// from the main thread, where Time.time may be read.
	/// </summary>
	bool				m_isSendTime = false;
	/// <summary>
	/// Set by OnConnected when EndConnect fails. Update reports the failure and clears the flag
	/// once it finds the lobby's scene maker.
	/// </summary>
	bool				m_isConnectionFail = false;
	/// <summary>
	/// Seconds left before a heartbeat is due; every successful Send resets it to 3, and Update
	/// counts it down by the frame time.
	/// </summary>
	float				m_lastSendTime;

	int				m_useId;
	
	public float m_logicTickTime;


	/// <summary>
	/// Starts out disconnected, in the CONNECTING step, with a five-reply ping challenge; no
	/// connection is made until Connect is called.
	/// </summary>
	public MatchServer()
	{
		m_isDisconnected = true;
		m_socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
		m_recvData = new byte[1024 * 20];
		m_step = (int)ServerStep.CONNECTING;
		m_pingChallengeCount = 5;
	}

	static MatchServer m_inst = null;

	/// <summary>
	/// Creates the shared instance on the first call and returns that same instance afterwards.
	/// </summary>
	public static MatchServer GetInst()
	{
		if (m_inst == null)
		{
			m_inst = new MatchServer();
		}
		return m_inst;
	}

	/// <summary>
	/// UserManager.RemoveUser reads this to tell whether the unit of a leaving user is still in
	/// play.
	/// </summary>
	public int GetStep()
	{ 
		return m_step; 
	}
	
	/// <summary>
	/// IPAddress.Parse throws on a malformed address before any connect begins. The connect
	/// finishes on a callback thread in OnConnected, which gets the socket back as the async state.
	/// </summary>
	public void Connect(string ip, int port)
	{
		m_hostEP = new IPEndPoint(IPAddress.Parse(ip), port);
		m_pingSec = 0;
		m_socket.BeginConnect(m_hostEP, OnConnected, m_socket);		
	}

	/// <summary>
	/// Closes the socket without creating a new one, unlike CloseSocket.
	/// </summary>
	public void OnDestroy()
	{	
		if (m_socket != null) 
		{
			m_socket.Close();
		}
	}

	/// <summary>
	/// A closed socket cannot connect again, so a fresh one is made for the next Connect.
	/// </summary>
	public void CloseSocket()
	{
		m_socket.Close();
		m_socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
	}

	/// <summary>
	/// Going back to CONNECTING lets MsgProcess accept the next res:match reply.
	/// </summary>
	public void ExitRoom()
	{
		CloseSocket();
		m_step = (int)ServerStep.CONNECTING;		
	}

	/// <summary>
	/// Handles at most one framed message per call, so a backlog of n complete messages takes n
	/// calls to drain.
	/// </summary>
	public void Update()
	{
		if (m_isConnectionFail) 
		{
			// The flag stays set, and the report is tried again next frame, until the lobby's
			// scene maker component is found.
			slobby_sceneMaker sceneMaker = GameObject.Find("/SceneMaker").GetComponent<slobby_sceneMaker>();
			if (sceneMaker != null) 
			{
				sceneMaker.ConnectionFail();	
				m_isConnectionFail = false;
			}
		}

		if (m_isSendTime) 
		{
			m_isSendTime = false;
			SendPingPacket();
		}

		// Once READY is reached, a heartbeat goes out whenever 3 seconds pass with nothing sent;
		// Send then resets the timer, so heartbeats repeat every 3 s of silence.
		m_lastSendTime -= Time.deltaTime;
		if (m_lastSendTime < 0 && m_step >= (int)ServerStep.READY) 
		{
			Send("{\"api\":\"heartbeat\"}");
		}


		// OnReceived appends to m_data on the socket thread, so the read and the trim below happen
		// under the same lock. Every branch releases the lock, and MsgProcess runs only after the
		// release.
		Monitor.Enter(this);
		if (m_data.Length > 0)
		{
			// A frame is the decimal length, a colon, then that many characters, e.g. "5:hello";
			// posIndex is where the colon sits.
			int posIndex = m_data.IndexOf(":");	// 포지션  위치
			if (posIndex > -1)
			{
				string posStr = m_data.Substring(0, posIndex);	// 포지션  스트링.

				int dataSize = int.Parse(posStr);	// 패킷 사이즈 이게 필요함..				
				// pack의 사이즈까지 모두 도착해야 처리함..
				if (m_data.Length >= posStr.Length + dataSize + 1)
				{
					// With m_data "5:hello3:abc", posStr is "5" and the check needs at least 1 + 5
					// + 1 = 7 characters, so msg becomes "hello" and m_data keeps "3:abc" for the
					// next call.
					string msg = m_data.Substring(posStr.Length + 1, dataSize);
					m_data = m_data.Substring(dataSize + posStr.Length + 1);
					Monitor.Exit(this);
					MsgProcess(msg);
				}
				else 
				{
					// Partial frame: it stays in m_data until more characters arrive.
					Monitor.Exit(this);
				}
			}
			else 
			{
				// No colon yet means that even the length prefix is incomplete.
				Monitor.Exit(this);
			}
		}
		else 
		{
			Monitor.Exit(this);
		}
	}

	/// <summary>
	/// Loads the Ready scene with a fade and moves to READY in the same call, so room events that
	/// need READY are accepted from this point on.
	/// </summary>
	public void GoToReadyRoom()
	{
		AutoFade.LoadLevel("Ready", 0.3f, 0.3f, Color.black);
		m_step = (int)ServerStep.READY;		
	}

	/// <summary>
	/// Each message is a JSON object whose "api" string selects the branch; a branch that also
	/// requires a particular m_step drops its message otherwise. Branches that change the room's
	/// user list set isUpdateList, so the ready screen redraws once at the end.
	/// </summary>
	public void MsgProcess(string msg)
	{
		JsonTextParser parser = new JsonTextParser();
		JsonObjectCollection root = (JsonObjectCollection)parser.Parse(msg);

		bool isUpdateList = false;

		// if ping packet
		if (root["api"].GetValue().ToString() == "res:ping" && m_isPingTest == true)
		{
			// Round trip in seconds turned into milliseconds; the cast drops any fraction of a
			// millisecond.
			float sendTime = Time.time - m_pingSendTime;
			float ping = sendTime * 1000;
			m_pingSec += (int)ping;

			// Pings go out one at a time, each after the previous reply. When the count reaches
			// zero the sum is divided by 5, e.g. 250 ms over five replies gives 50, and the match
			// request goes out carrying it.
			--m_pingChallengeCount;
			if (m_pingChallengeCount <= 0) 
			{
				m_isPingTest = false;
				m_pingChallengeCount = 5;
				m_pingSec /= 5;
				MonoBehaviour.print("Ping : " + m_pingSec);
				SendMyInfo();
			}
			else 
			{
				SendPingPacket();
			}
		}

		else if (root["api"].GetValue().ToString() == "res:match" && m_step == (int)ServerStep.CONNECTING)
		{	
			// Reply to the match request, handled only while CONNECTING. When it carries a fail
			// node, only the full-room code is reported to the lobby.
			slobby_sceneMaker sceneMaker = GameObject.Find("/SceneMaker").GetComponent<slobby_sceneMaker>();

			JsonObjectCollection body = (JsonObjectCollection)root["ref"];
			JsonObjectCollection failNode = (JsonObjectCollection)body["fail"];
			if (failNode != null) 
			{
				int failType = int.Parse(failNode["type"].GetValue().ToString());
				if (failType == (int)ErrorCode.FULL_ROOM) 
				{
					if (sceneMaker != null) 
					{
						sceneMaker.FullRoomError();						
					}
				}
			}

			else 
			{
				// On success the reply's user list replaces the local one. With the tutorial
				// running only the step changes. Otherwise the lobby scene maker is told, or, when
				// none is found, the Ready scene is loaded.
				UserManager.GetInst().RefreshUserList(msg);

				if (Tutorial.GetInst().IsEnable() == false) 
				{	
					if (sceneMaker != null) 
					{
						sceneMaker.Connected();
						m_step = (int)ServerStep.READY;
					}
					else
					{
						GoToReadyRoom();
					}
				}
				else 
				{
					m_step = (int)ServerStep.READY;
				}
			
			}
		}
		else if (root["api"].GetValue().ToString() == "evt:match")
		{
			// Another player joined; UserManager adds them at the end of its list.
			UserManager.GetInst().OtherUserJoin(msg);
			isUpdateList = true;
		}
		else if (root["api"].GetValue().ToString() == "evt:ready")
		{
			UserManager.GetInst().UserReadyUpdate(msg);
			isUpdateList = true;
		}
		else if (root["api"].GetValue().ToString() == "evt:out")
		{
			// UserOut finds the user by srl and removes them; in game, a unit that is still alive
			// is queued for GetOutedUnit.
			UserManager.GetInst().UserOut(msg);
			isUpdateList = true;
		}
		else if (root["api"].GetValue().ToString() == "res:ready")
		{

		}
		// chat
		else if (root["api"].GetValue().ToString() == "evt:bc" && m_step == (int)ServerStep.READY)
		{
			// The broadcast payload reaches the ready screen only during READY.
			JsonObjectCollection body = (JsonObjectCollection)root["ref"];
			ready_sceneMaker sceneMaker = GameObject.Find("/SceneMaker").GetComponent<ready_sceneMaker>();
			if (sceneMaker != null) 
			{
				sceneMaker.RecvMsg(body);
			}
		}
		else if (root["api"].GetValue().ToString() == "evt:chat")
		{
			// The payload carries the sender's userId, a ChatType number and, under ref, the text
			// or the emoticon index, in the same shape that SendChatMsg builds.
			JsonObjectCollection body = (JsonObjectCollection)root["ref"];
			
			string userSrl = body["userId"].GetValue().ToString();
			int type = int.Parse(body["type"].GetValue().ToString());

			MonoBehaviour.print(msg);
			
			if (type == (int)ChatType.TEXT) 
			{
			}
			else if (type == (int)ChatType.EMOTICON) 
			{
				int emoticonIdx = int.Parse(body["ref"].GetValue().ToString());
			}
		}
		// start
		else if (m_step == (int)ServerStep.READY && root["api"].GetValue().ToString() == "evt:start")
		{
			
			// Game start, taken only in READY. Human users are marked offline first. body holds
			// one entry per user keyed by srl; the entry whose share has a master node, built by
			// the room master in SendStartMsg, supplies the map, the seed and the slot order.
			int seed = 0;
			string mapName = string.Empty;

			UserManager.GetInst().ResetData();

			JsonObjectCollection body = (JsonObjectCollection)root["ref"];
			foreach (JsonObject obj in body)
			{
				JsonObjectCollection user = (JsonObjectCollection)obj;

				if (user["share"].GetValue() != null) 
				{
					JsonObjectCollection shareNode = (JsonObjectCollection)user["share"];
					UserManager.GetInst().GetUser(user.Name).SetUserShare(shareNode);
					
					JsonObjectCollection master = (JsonObjectCollection)shareNode["master"];
					if (master != null) 
					{
						mapName = master["mapName"].GetValue().ToString();
						JsonArrayCollection userSequence = (JsonArrayCollection)master["userSequence"];
						seed = int.Parse(master["seed"].GetValue().ToString());

						
						// Unless the tutorial is running, bots fill the empty places up to four
						// players, seeded with the master's seed, the same value that every client
						// receives.
						if (Tutorial.GetInst().IsEnable() == false) 
						{	
							AddBot(seed);
						}

						// Bots are added before this loop, so the entries cover them too: entry i
						// becomes the index of the i-th user in list order.
						for (int i=0; i<userSequence.Count; i++) 
						{
							int charSlotIdx = int.Parse(userSequence[i].GetValue().ToString());
							UserManager.GetInst().GetUser(i).index = charSlotIdx;
						}
						// The map is seeded with the same seed as the bots before it is loaded.
						MapManager.GetInst().SetRandomSeed(seed);
						MapManager.GetInst().LoadMap(mapName);
						MapManager.GetInst().SetTagger(null);
					}	
				}
			}

			// The chosen ready items are paid as the game starts, and the gold held back for them let go.
			foreach (ReadyItem item in UserManager.GetInst().myUser.readyItemList)
			{
				PlayerManager.GetInst().OffsetGold(-item.GetGold());
			}
			PlayerManager.GetInst().SetGoldReducer(0);

			AutoFade.LoadLevel("Game", 0.3f, 0.3f, Color.black);
			// The step becomes IN_GAME as soon as the Game scene load starts, so evt:sync messages
			// are accepted from then on.
			m_step = (int)ServerStep.IN_GAME;
		}
		else if (m_step == (int)ServerStep.IN_GAME && root["api"].GetValue().ToString() == "evt:sync") 
		{
			// The game scene maker is cached after the first successful find; sync payloads that
			// arrive while it is missing are dropped.
			if (m_sceneMaker == null) 
			{
				m_sceneMaker = GameObject.Find("/SceneMaker").GetComponent<game_sceneMaker>();
			}
			if (m_sceneMaker)
				m_sceneMaker.MsgProcess((JsonObjectCollection)root["ref"]);
		}
		
		else if (m_step == (int)ServerStep.IN_GAME && root["api"].GetValue().ToString() == "res:end") 
		{
			MonoBehaviour.print(msg);
			JsonObjectCollection body = (JsonObjectCollection)root["ref"];
			JsonObjectCollection dataNode = (JsonObjectCollection)body["data"];
			
			m_matchResultSrl = dataNode["rewardSrl"].GetValue().ToString();
		}

		// One redraw after any join, ready or leave event, and only while in the READY step.
		if (isUpdateList == true && m_step == (int)ServerStep.READY)
		{
			GameObject sceneMaker = GameObject.Find("/SceneMaker");
			if (sceneMaker) 
			{
				ready_sceneMaker sceneMakerCs = sceneMaker.GetComponent<ready_sceneMaker>();
				if (sceneMakerCs) 
				{
					sceneMakerCs.RefreshUserList();
				}
			}
		}

	}

	/// <summary>
	/// Fills the room up to four players with bots written as fake evt:match messages, so they go
	/// through the same OtherUserJoin path as real players. With 2 users, restSlot is 2 and the
	/// bots get srl com1 and com2. Both random sources are seeded first, so the order of the calls
	/// below decides the values each bot gets.
	/// </summary>
	void AddBot(int seed)
	{
		SubUtil.SetRandomSeed(seed);
		CharManager.GetInst().SetRandomSeed(seed);
		int restSlot = 4 - UserManager.GetInst().GetUserCount();
		for (int i=1; i<=restSlot; i++)
		{
			string randomNickStr = SubUtil.GenerateRandomNick();
			int randomCharId = CharManager.GetInst().PickRandomCharId();
			string country = SubUtil.GetRandomCountry();
			string pack = "{\"api\":\"evt:match\",\"ref\":{\"srl\":\"com"+i+"\",\"brief\":{\"_id\":\""+randomNickStr+"\",\"_level\":1,\"country\":\""+country+"\",\"charInfo\":{\"charId\":"+randomCharId+",\"level\":1},\"equipList\":[]}}}";
			User newUser = UserManager.GetInst().OtherUserJoin(pack);
			// OtherUserJoin marks every joiner offline, so bots are switched back online and
			// flagged as AI, which also keeps ResetData from clearing them.
			newUser.m_isOnline = true;
			newUser.isAI = true;
		}
	}

	/// <summary>
	/// Replies are handled only in Update on this same thread, so a reply cannot be processed
	/// before the send time below is stored.
	/// </summary>
	void SendPingPacket() 
	{
		Send("{\"api\":\"ping\"}");
		m_pingSendTime = Time.time;		
	}

	/// <summary>
	/// Frames msg with its length in characters, not bytes, e.g. {"api":"ping"} goes out as
	/// "14:{"api":"ping"}"; the receiver also counts characters after UTF-8 decoding. The send
	/// blocks the caller, and any exception marks the client disconnected without being rethrown.
	/// </summary>
	public void Send(string msg)
	{
		try {
			if (m_isDisconnected == false) 
			{
				string sendMsg = msg.Length.ToString() + ":" + msg;
				byte[] sendData = Encoding.UTF8.GetBytes(sendMsg);
				m_socket.Send(sendData);
				m_lastSendTime = 3;
			}
		}
		catch (Exception) {
			OnDisconnected();
		}
	}

	/// <summary>
	/// Builds the match request: a brief of this player (id, level, country, current character,
	/// equipped items, an optional pet) plus the ticket, the measured ping and the token. It runs
	/// when the ping test ends, so pingSec holds the five-reply average.
	/// </summary>
	public void SendMyInfo()
	{

		User myUser = UserManager.GetInst().myUser;
		CharacterOwn curChar = PlayerManager.GetInst().GetCurCharacter();
		PetOwn curPet = PlayerManager.GetInst().GetCurPet();		

		JsonObjectCollection root = new JsonObjectCollection();
		
		root.Add(new JsonStringValue("api", "match"));
		JsonObjectCollection brief = new JsonObjectCollection("brief");
		
		brief.Add(new JsonStringValue("_id", myUser.id));
		brief.Add(new JsonNumericValue("_level", PlayerManager.GetInst().GetLevel()));
		brief.Add(new JsonStringValue("country", PlayerManager.GetInst().countryCode));
		
		JsonObjectCollection charInfoNode = new JsonObjectCollection("charInfo");
		charInfoNode.Add(new JsonNumericValue("charId", curChar.GetChar().GetId()));
		charInfoNode.Add(new JsonNumericValue("level", curChar.GetLevel()));
		brief.Add(charInfoNode);

		JsonArrayCollection equipArrayNode = new JsonArrayCollection("equipList");

		// Checks slots 0 up to the character's max slot minus one, and leaves empty slots out of
		// equipList.
		for (int i=0; i<curChar.GetChar().GetMaxSlot(); i++) 
		{
			EquipmentOwn equip = PlayerManager.GetInst().GetEquiped(i);
			if (equip != null) 
			{
				JsonObjectCollection item = new JsonObjectCollection();
				item.Add(new JsonNumericValue("equipId", equip.GetEquip().GetId()));
				item.Add(new JsonNumericValue("level", equip.GetLevel()));
				equipArrayNode.Add(item);
			}
		}
		brief.Add(equipArrayNode);

		if (curPet != null) 
		{
			// petInfo
			JsonObjectCollection petInfoNode = new JsonObjectCollection("petInfo");
			petInfoNode.Add(new JsonNumericValue("petId", curPet.GetPet().GetId()));
			petInfoNode.Add(new JsonNumericValue("level", curPet.GetLevel()));
			brief.Add(petInfoNode);
		}

		JsonObjectCollection refNode = new JsonObjectCollection("ref");
		
		refNode.Add(new JsonStringValue("ticket", PlayerManager.GetInst().GetTicket()));
		refNode.Add(new JsonNumericValue("pingSec", m_pingSec));
		if (m_userToken != string.Empty) 
		{
			refNode.Add(new JsonStringValue("token", m_userToken));
		}
		refNode.Add(brief);
		
		root.Add(refNode);
		
		MonoBehaviour.print("Send => " + root.ToString());
		Send(root.ToString());
	}

	/// <summary>
	/// Runs on a socket callback thread. A zero-byte read means the peer closed the connection; on
	/// that or on any exception the client is marked disconnected and no further receive is
	/// started.
	/// </summary>
	void OnReceived(System.IAsyncResult ar)
    {
		try 
		{
	        Socket client = (Socket)ar.AsyncState;
	        int recvTotalLength = client.EndReceive(ar);
			if (recvTotalLength > 0) 
			{
				Monitor.Enter(this);
				// GetMaxCharCount sizes the array for the worst case, and only the count that
				// GetChars returns is kept.
				char[] chars = new char[Encoding.UTF8.GetMaxCharCount(recvTotalLength)];
				m_data += new string(chars, 0, m_decoder.GetChars(m_recvData, 0, recvTotalLength, chars, 0));
				Monitor.Exit(this);	
				
				// again recv
				client.BeginReceive(m_recvData, 0, m_recvData.Length, SocketFlags.None, new System.AsyncCallback(OnReceived), client);
			}
			else {
				OnDisconnected();
			}
		}
		catch {
			OnDisconnected();
		}		
    }

	/// <summary>
	/// Only raises the flag. The socket stays open and the step is unchanged, and every later Send
	/// is dropped until a new connect succeeds.
	/// </summary>
	public void OnDisconnected()
	{
		MonoBehaviour.print("Disconnected");
		m_isDisconnected = true;
	}

	/// <summary>
	/// The ref field holds the text for TEXT and the emoticon index for EMOTICON; any other type is
	/// sent without a ref.
	/// </summary>
	public void SendChatMsg(int type, string text, int emoticonIdx)
	{
		JsonObjectCollection root = new JsonObjectCollection();
		
		root.Add(new JsonStringValue("api", "chat"));
		JsonObjectCollection refNode = new JsonObjectCollection("ref");
		refNode.Add(new JsonNumericValue("type", type));
		
		if (type == (int)ChatType.TEXT) 
		{
			refNode.Add(new JsonStringValue("ref", text));
		}
		else if (type == (int)ChatType.EMOTICON) 
		{
			refNode.Add(new JsonNumericValue("ref", emoticonIdx));
		}
		root.Add(refNode);
		Send(root.ToString());
	}


	/// <summary>
	/// Every player sends their selected ready items. Only the room master, the first user in
	/// UserManager's list, adds the master node with the map, slot order and seed that each
	/// client's evt:start handling reads.
	/// </summary>
	public void SendStartMsg()
	{
		JsonObjectCollection root = new JsonObjectCollection();
		
		root.Add(new JsonStringValue("api", "start"));
		JsonObjectCollection refNode = new JsonObjectCollection("ref");

		JsonObjectCollection shareNode = new JsonObjectCollection("share");
		if (UserManager.GetInst().IsRoomMaster() == true) 
		{
			string curMapName = m_curMapName;	// 맵 동기화 시켜줘야 함 
			int   slotCount = 4;
			JsonObjectCollection masterNode = new JsonObjectCollection("master");
			masterNode.Add(new JsonStringValue("mapName", curMapName));

			List<int> restSlots = new List<int>();
			List<int> sequenceList = new List<int>();
			for (int j=0; j<4; j++) 
			{
				restSlots.Add(j);
			}

			System.Random random = new System.Random();
			// Draws without replacement, so sequenceList is a shuffle of 0..3; picks 2, 0, 1, 0
			// from the shrinking list [0,1,2,3] give 2, 0, 3, 1.
			for (int j = 0; j < slotCount; j++)
			{
				int charIdx = random.Next(restSlots.Count);
				sequenceList.Add(restSlots[charIdx]);
				restSlots.RemoveAt(charIdx);
			}


			JsonArrayCollection userSequenceNode = new JsonArrayCollection();
			for (int j = 0; j < slotCount; j++) 
			{
				userSequenceNode.Add(new JsonNumericValue(sequenceList[j]));
			}

			masterNode.Add(new JsonArrayCollection("userSequence", userSequenceNode));

			// Seed in [0, 9999999), shared with every client through evt:start for the map and the
			// bots.
			int seed = new System.Random().Next(9999999);
			masterNode.Add(new JsonNumericValue("seed", seed));

			shareNode.Add(masterNode);
		}

		JsonArrayCollection itemCsvIdsNode = new JsonArrayCollection("itemCsvIds");
		// Selected items are read, as their type numbers, from every ready_itemBtn in the loaded
		// scenes.
		foreach (ready_itemBtn item in UnityEngine.Object.FindObjectsOfType(typeof(ready_itemBtn)))
		{
			if (item.IsSelected())
			{
				itemCsvIdsNode.Add(new JsonNumericValue((int)item.type));
			}
		}
		shareNode.Add(itemCsvIdsNode);

		refNode.Add(shareNode);
		root.Add(refNode);
		Send(root.ToString());
	}

	/// <summary>
	/// Seconds are truncated to whole seconds, e.g. 73.9 is sent as 73.
	/// </summary>
	public void SendResultInfo(int rank, int hp, float sec, int sp, int kill)
	{
		JsonObjectCollection root = new JsonObjectCollection();
		
		root.Add(new JsonStringValue("api", "end"));
		JsonObjectCollection refNode = new JsonObjectCollection("ref");
		refNode.Add(new JsonNumericValue("rank", rank));
		refNode.Add(new JsonNumericValue("remainHp", hp));
		refNode.Add(new JsonNumericValue("sec", (int)sec));
		refNode.Add(new JsonNumericValue("acquireSp", sp));
		refNode.Add(new JsonNumericValue("killCnt", kill));
		root.Add(refNode);
		MonoBehaviour.print("Send => " + root.ToString());
		Send(root.ToString());
	}

	/// <summary>
	/// Closes the connection, resets the step to CONNECTING and fades to the lobby scene.
	/// </summary>
	public void GoToLobby()
	{
		ExitRoom();
		AutoFade.LoadLevel("SLobby", 0.3f, 0.3f, Color.black);
	}

	/// <summary>
	/// On failure only the flag is set, and Update reports it. On success the receive loop starts,
	/// and m_isSendTime asks Update to begin the ping test, which ends by sending the match
	/// request.
	/// </summary>
	private void OnConnected(System.IAsyncResult ar)
    {
        Socket client = (Socket)ar.AsyncState;
		try 
		{
			client.EndConnect(ar);
		}
		catch (SocketException e)
		{	
			MonoBehaviour.print("match connection error : " + e);
			m_isConnectionFail = true;
			return;
		}

		MonoBehaviour.print("match connected step" + m_step);
		m_isDisconnected = false;
		
		client.BeginReceive(m_recvData, 0, m_recvData.Length, SocketFlags.None, new System.AsyncCallback(OnReceived), client);

		m_isSendTime = true;
    }

	game_sceneMaker m_sceneMaker = null;

}

// Web API server
public class WServer 
{
	string m_url;

	public WServer()
	{
		// The address is a setting (GAME_WEB_SERVER, host:port); the game's own server is the default.
		m_url = System.Environment.GetEnvironmentVariable("GAME_WEB_SERVER") ?? "game-api.example";
	}

	static WServer m_inst = null;

	public static WServer GetInst()
	{
		if (m_inst == null)
		{
			m_inst = new WServer();
		}
		return m_inst;
	}

	/// <summary>
	/// reqStr is appended exactly as given, with no escaping.
	/// </summary>
	public WWW Request(string reqStr)
	{
		return new WWW("http://" + m_url + "/?" + reqStr);
	}

	/// <summary>
	/// Removing spaces and backslashes also hits JSON string values, e.g. {"name": "a b"} becomes
	/// {"name":"ab"}. EscapeUriString then escapes the whole URL but leaves characters such as
	/// &amp; and ? inside paramStr as they are.
	/// </summary>
	public WWW Request(string api, string paramStr)
	{	
		paramStr = paramStr.Replace("\t", string.Empty);
		paramStr = paramStr.Replace("\n", string.Empty);
		paramStr = paramStr.Replace("\r", string.Empty);
		paramStr = paramStr.Replace("\\", string.Empty);
		paramStr = paramStr.Replace(" ", string.Empty);
		string reqStr = "http://" + m_url + "/public/" + api + "/?p=" + paramStr;
		
		reqStr = System.Uri.EscapeUriString(reqStr);
		return new WWW(reqStr);
	}

	/// <summary>
	/// Same cleanup as Request, but the ticket always goes in the query, and p is left out when the
	/// cleaned parameters are exactly {}.
	/// </summary>
	public WWW RequestT(string api, string paramStr)
	{	
		paramStr = paramStr.Replace("\t", string.Empty);
		paramStr = paramStr.Replace("\n", string.Empty);
		paramStr = paramStr.Replace("\r", string.Empty);
		paramStr = paramStr.Replace("\\", string.Empty);
		paramStr = paramStr.Replace(" ", string.Empty);
		string reqStr = "http://" + m_url + "/ingame/" + api + "/?ticket=" + PlayerManager.GetInst().GetTicket();
		if (paramStr != "{}") 
		{
			reqStr +=  "&p=" + paramStr;
		}

		reqStr = System.Uri.EscapeUriString(reqStr);

		return new WWW(reqStr);
	}

	/// <summary>
	/// Sends the fields as a form to the server root; given a form, WWW makes a POST.
	/// </summary>
	public WWW POST(Dictionary<string, string> paramMap)
	{
		WWWForm form = new WWWForm();
		foreach(KeyValuePair<string, string> param in paramMap) 
		{
            form.AddField(param.Key, param.Value);
		}
		WWW www = new WWW("http://" + m_url, form);
		
		return www;
	}
}
