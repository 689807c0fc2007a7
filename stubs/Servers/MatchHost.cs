// Stand-in for the game's match server, the TCP server that src/MatchServer.cs talks to: rooms of up to
// four users on 127.0.0.1. Frames both ways are "N:json", N being the json's length in characters (as
// MatchServer.Send writes it). It answers ping, match, bc, chat, start, standby, sync, end and heartbeat
// with the res:/evt: messages MatchServer.MsgProcess reads, and while a game runs sends evt:sync every
// 0.1 s with each user's last share.
//
// Choices taken from the client (src/):
// - A user's srl is its ticket: the client knows itself by the srl the login gave it
//   (PlayerManager.GetId(), used as srl in Tutorial.StartTutorial), and the match message carries
//   only the ticket, so the web API's login must answer with user.srl equal to the ticket.
// - evt:start goes out when the room master's start arrives: only the master sends start
//   (ready_sceneMaker.RealStart, slobby_sceneMaker's waiting count); the others wait for evt:start.
// - evt:sync ticks start once every user in the started room has sent standby (game_sceneMaker
//   handles no message before it sends standby) and carry only users that have sent a sync share
//   (game_sceneMaker.MsgProcess reads skill1, skill2, itemUse, pos and dir from each one).
// - A room started by its master alone gets no ticks: the client then plays by itself
//   (IS_SINGLE_PLAY, its own 0.1 s loop through Tutorial.Update) and sends no sync. So does a
//   started room left with one user after one more tick: game_sceneMaker reads the evt:out in a
//   tick, then plays by itself.
// - evt:bc goes to the others only: ready_sceneMaker.SendChat shows the sender's own line itself.
// - A started room takes no one (res:match fail FULL_ROOM, the only fail the client knows).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

namespace Servers
{
	public class MatchHost
	{
		const int ROOM_SIZE = 4;
		const int FULL_ROOM = 1;	// the game's ErrorCode.FULL_ROOM
		const int TICK_MS = 100;

		class Conn
		{
			public int id;
			public Socket socket;
			public string ticket;		// set by match
			public string srl;
			public JsonNode brief;
			public Room room;
			public JsonObject startShare;	// the share of its start message
			public JsonNode syncShare;		// its last share while playing
			public bool standby;
		}

		class Room
		{
			public string id;
			public List<Conn> users = new List<Conn>();	// in order of joining; users[0] is the master
			public bool started;
			public bool running;
			public bool solo;	// started with one user, or left with one
		}

		readonly int port;
		readonly object gate = new object();
		readonly List<Conn> conns = new List<Conn>();
		readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();
		TcpListener listener;
		Timer ticker;
		int nextConn, nextRoom = 1000, nextGuest, nextReward;

		// Called on each end message with the user's ticket, rank, remainHp, acquireSp and killCnt, for
		// the web API's room/reward (WebApi.ReportEnd); unset, the result is only answered.
		public Action<string, int, int, int, int> OnEnd;
		// Called as a game starts with each user's ticket and the ready items of its start share
		// (itemCsvIds), for the web API to take their gold (WebApi.ReportItems).
		public Action<string, int[]> OnStart;

		public MatchHost(int port)
		{
			this.port = port;
		}

		public void Start()
		{
			listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			new Thread(AcceptLoop) { IsBackground = true, Name = "match accept" }.Start();
			ticker = new Timer(Tick, null, TICK_MS, TICK_MS);
		}

		public void Stop()
		{
			lock (gate)
			{
				ticker?.Dispose();
				listener?.Stop();
				foreach (Conn c in conns.ToArray())
				{
					c.socket.Close();
				}
			}
		}

		void AcceptLoop()
		{
			while (true)
			{
				Socket socket;
				try
				{
					socket = listener.AcceptSocket();
				}
				catch (Exception)
				{
					return;	// stopped
				}
				socket.NoDelay = true;
				socket.SendTimeout = 2000;
				Conn c = new Conn { socket = socket };
				lock (gate)
				{
					c.id = ++nextConn;
					conns.Add(c);
				}
				Console.WriteLine("match: #" + c.id + " connected");
				new Thread(() => Serve(c)) { IsBackground = true, Name = "match #" + c.id }.Start();
			}
		}

		// Reads frames until the connection closes. A frame may come split across reads, or several in one.
		void Serve(Conn c)
		{
			byte[] bytes = new byte[8192];
			char[] chars = new char[Encoding.UTF8.GetMaxCharCount(bytes.Length)];
			Decoder decoder = Encoding.UTF8.GetDecoder();
			StringBuilder data = new StringBuilder();
			try
			{
				int n;
				while ((n = c.socket.Receive(bytes)) > 0)
				{
					data.Append(chars, 0, decoder.GetChars(bytes, 0, n, chars, 0));
					string msg;
					while ((msg = NextFrame(data)) != null)
					{
						Handle(c, msg);
					}
				}
			}
			catch (SocketException)
			{
			}
			catch (ObjectDisposedException)
			{
			}
			catch (Exception e)
			{
				Console.WriteLine("match: " + Who(c) + " closing: " + e.Message);
			}
			c.socket.Close();
			Leave(c);
		}

		static string NextFrame(StringBuilder data)
		{
			int colon = -1;
			for (int i = 0; i < data.Length && i < 10; i++)
			{
				if (data[i] == ':')
				{
					colon = i;
					break;
				}
			}
			if (colon < 0)
			{
				if (data.Length >= 10) throw new FormatException("no length prefix");
				return null;
			}
			int size = int.Parse(data.ToString(0, colon));
			if (data.Length < colon + 1 + size) return null;
			string msg = data.ToString(colon + 1, size);
			data.Remove(0, colon + 1 + size);
			return msg;
		}

		void Handle(Conn c, string msg)
		{
			JsonObject root = null;
			try
			{
				root = JsonNode.Parse(msg) as JsonObject;
			}
			catch (JsonException)
			{
			}
			lock (gate)
			{
				Log("<- " + Who(c), msg);
				string api = root == null ? null : Str(root["api"]);
				JsonObject body = root == null ? null : root["ref"] as JsonObject;
				if (body == null) body = new JsonObject();
				if (api == "ping")
				{
					Send(c, new JsonObject { ["api"] = "res:ping" });
				}
				else if (api == "match")
				{
					Match(c, body);
				}
				else if (api == "heartbeat")
				{
				}
				else if (c.room == null)
				{
					Console.WriteLine("   ignored (not in a room)");
				}
				else if (api == "bc")
				{
					SendRoom(c.room, new JsonObject { ["api"] = "evt:bc", ["ref"] = new JsonObject { ["userSrl"] = c.srl, ["data"] = body.DeepClone() } }, c);
				}
				else if (api == "chat")
				{
					SendRoom(c.room, new JsonObject { ["api"] = "evt:chat", ["ref"] = new JsonObject { ["userId"] = c.srl, ["type"] = body["type"]?.DeepClone(), ["ref"] = body["ref"]?.DeepClone() } }, null);
				}
				else if (api == "start")
				{
					StartMsg(c, body);
				}
				else if (api == "standby")
				{
					c.standby = true;
				}
				else if (api == "sync" || api == "share")
				{
					if (body["share"] is JsonObject share) c.syncShare = share.DeepClone();
				}
				else if (api == "end")
				{
					OnEnd?.Invoke(c.ticket, Int(body["rank"]), Int(body["remainHp"]), Int(body["acquireSp"]), Int(body["killCnt"]));
					Send(c, new JsonObject { ["api"] = "res:end", ["ref"] = new JsonObject { ["data"] = new JsonObject { ["rewardSrl"] = "reward" + (++nextReward) } } });
				}
				else
				{
					Console.WriteLine("   ignored");
				}
			}
		}

		// match: join the token's room (made if missing), else any open room, else a new one.
		void Match(Conn c, JsonObject body)
		{
			if (c.room != null)
			{
				Console.WriteLine("   ignored (already in room " + c.room.id + ")");
				return;
			}
			string token = Str(body["token"]);
			Room room = null;
			if (!string.IsNullOrEmpty(token))
			{
				rooms.TryGetValue(token, out room);
			}
			else
			{
				foreach (Room r in rooms.Values)
				{
					if (!r.started && r.users.Count < ROOM_SIZE)
					{
						room = r;
						break;
					}
				}
				while (token == null || rooms.ContainsKey(token))
				{
					token = (++nextRoom).ToString();
				}
			}
			if (room != null && (room.started || room.users.Count >= ROOM_SIZE))
			{
				Send(c, new JsonObject { ["api"] = "res:match", ["ref"] = new JsonObject { ["fail"] = new JsonObject { ["type"] = FULL_ROOM } } });
				return;
			}
			if (room == null)
			{
				room = new Room { id = token };
				rooms[token] = room;
				Console.WriteLine("   room " + token + " made");
			}

			c.ticket = Str(body["ticket"]);
			string srl = string.IsNullOrEmpty(c.ticket) ? "guest" + (++nextGuest) : c.ticket;
			if (room.users.Exists(u => u.srl == srl))
			{
				Console.WriteLine("   warning: srl " + srl + " is already in room " + room.id + "; the web API should give each login its own ticket");
				srl += "-" + c.id;
			}
			c.srl = srl;
			c.brief = body["brief"]?.DeepClone() ?? new JsonObject();
			c.room = room;
			c.startShare = null;
			c.syncShare = null;
			c.standby = false;
			room.users.Add(c);

			JsonArray users = new JsonArray();
			foreach (Conn u in room.users)
			{
				users.Add(new JsonObject { ["srl"] = u.srl, ["brief"] = u.brief.DeepClone(), ["isReady"] = false });
			}
			JsonObject data = new JsonObject { ["users"] = users, ["masterUserId"] = room.users[0].srl, ["roomId"] = room.id };
			Send(c, new JsonObject { ["api"] = "res:match", ["ref"] = new JsonObject { ["data"] = data } });
			SendRoom(room, new JsonObject { ["api"] = "evt:match", ["ref"] = new JsonObject { ["srl"] = srl, ["brief"] = c.brief.DeepClone() } }, c);
		}

		// start: keep the user's share; the master's start starts the room (the others never send one).
		void StartMsg(Conn c, JsonObject body)
		{
			Room room = c.room;
			if (room.started)
			{
				Console.WriteLine("   ignored (room " + room.id + " already started)");
				return;
			}
			JsonObject share = body["share"] as JsonObject;
			share = share == null ? new JsonObject() : (JsonObject)share.DeepClone();
			bool isMaster = room.users[0] == c;
			if (!isMaster) share.Remove("master");
			c.startShare = share;
			if (!isMaster) return;

			room.started = true;
			room.solo = room.users.Count == 1;
			JsonObject all = new JsonObject();
			foreach (Conn u in room.users)
			{
				all[u.srl] = new JsonObject { ["share"] = u.startShare == null ? new JsonObject() : u.startShare.DeepClone() };
				if (u.startShare?["itemCsvIds"] is JsonArray items) OnStart?.Invoke(u.ticket, items.Select(Int).ToArray());
			}
			SendRoom(room, new JsonObject { ["api"] = "evt:start", ["ref"] = all }, null);
		}

		// Every 0.1 s: evt:sync to each running room with each user's last share.
		void Tick(object state)
		{
			lock (gate)
			{
				foreach (Room room in rooms.Values)
				{
					if (!room.started || room.solo) continue;
					if (!room.running)
					{
						if (!room.users.TrueForAll(u => u.standby)) continue;
						room.running = true;
						Console.WriteLine("   room " + room.id + ": all users on standby, the game runs");
					}
					JsonObject all = new JsonObject();
					foreach (Conn u in room.users)
					{
						if (u.syncShare != null)
						{
							all[u.srl] = new JsonObject { ["ddt"] = TICK_MS, ["share"] = u.syncShare.DeepClone() };
						}
					}
					SendRoom(room, new JsonObject { ["api"] = "evt:sync", ["ref"] = all }, null);
					room.solo = room.users.Count == 1;
				}
			}
		}

		// A closed connection leaves its room: evt:out to the others; an empty room is dropped.
		void Leave(Conn c)
		{
			lock (gate)
			{
				conns.Remove(c);
				Console.WriteLine("match: " + Who(c) + " disconnected");
				Room room = c.room;
				if (room == null) return;
				c.room = null;
				room.users.Remove(c);
				if (room.users.Count == 0)
				{
					rooms.Remove(room.id);
					Console.WriteLine("   room " + room.id + " dropped");
					return;
				}
				SendRoom(room, new JsonObject { ["api"] = "evt:out", ["ref"] = new JsonObject { ["outUserSrl"] = c.srl } }, null);
			}
		}

		void Send(Conn c, JsonObject msg)
		{
			string json = msg.ToJsonString();
			Log("-> " + Who(c), json);
			Write(c, json);
		}

		void SendRoom(Room room, JsonObject msg, Conn except)
		{
			string json = msg.ToJsonString();
			List<string> to = new List<string>();
			foreach (Conn u in room.users)
			{
				if (u != except) to.Add(u.srl);
			}
			if (to.Count == 0) return;
			Log("-> room " + room.id + " [" + string.Join(",", to) + "]", json);
			foreach (Conn u in room.users.ToArray())
			{
				if (u != except) Write(u, json);
			}
		}

		// Non-ASCII is written escaped (ToJsonString's default), so the frame is plain ASCII.
		static void Write(Conn c, string json)
		{
			try
			{
				c.socket.Send(Encoding.UTF8.GetBytes(json.Length + ":" + json));
			}
			catch (Exception)
			{
				c.socket.Close();	// its reader sees the close and leaves the room
			}
		}

		static string Who(Conn c)
		{
			return c.srl == null ? "#" + c.id : c.srl;
		}

		static string Str(JsonNode node)
		{
			if (node == null) return null;
			if (node.GetValueKind() == JsonValueKind.String) return node.GetValue<string>();
			return node.ToJsonString();
		}

		static int Int(JsonNode node)
		{
			double d;
			return double.TryParse(Str(node), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d) ? (int)d : 0;
		}

		static void Log(string prefix, string json)
		{
			Console.WriteLine(prefix + " " + (json.Length > 160 ? json.Substring(0, 160) + "..." : json));
		}
	}
}
