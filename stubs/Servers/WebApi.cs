// Stand-in for the game's web API server, the one class WServer (end of src/MatchServer.cs) talks to.
// GET /public/auth/login/?p={json} and GET /ingame/{api}/?ticket={ticket}&p={json}; every answer is
// 200 application/json: {"data":{...}} or {"fail":{"code":N,"message":"..."}} (SubUtil.FailCheckLog).
// One player's record is kept in memory; each endpoint answers in the shape its PlayerManager.Parse*
// method or calling coroutine reads, and changes the record as the real server would. Prices, rates
// and level caps come from the game's own tables (Resources/Csv, copied beside the program as Csv/).
//
// Fail codes: 1 unknown ticket, 2 bad request (unknown api, bad json, missing or wrong parameter),
// 3 nickname with characters CheckNickname refuses, 4 nickname taken (TakenNames), 5 not enough gold,
// 6 not enough gems, 7 reward not due yet, 8 already owned or received, 9 not owned,
// 10 already at the top level, 11 no victory streak to restore, 12 the item is mounted.
//
// Choices of this stand-in: the time reward gives TimeRewardGold, the ad reward AdRewardGold, the
// tutorial's once reward TutorialRewardGold. room/reward takes the game's result from ReportEnd
// (the match stand-in or a test may call it); without one the game counts as a loss in 4th place.
// Its gold is the rank table's points plus the acquired sp; the rank points follow the client's
// User.GameEndSetReward. The first victory clears a quest granting character 200 (clearQuest).
// The gacha draws by the character table's rate among the characters no quest grants.
// ReportItems (the match stand-in's, as a game starts) takes the ready items' gold (Csv/item).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

namespace Servers
{
	// An owned equipment piece or pet.
	public class OwnedItem
	{
		public string id;
		public int csvId;
		public int level = 1;
	}

	// The end of one game, as the client sends it to the match server ("end").
	public class GameResult
	{
		public int rank = 4;
		public int remainHp;
		public int acquireSp;
		public int killCnt;
	}

	// The player's record; field names are those of the answers.
	public class PlayerRecord
	{
		public string srl = "5000000000000000000000a1";
		public int channelType = 0;
		public string channelRefId = string.Empty;
		public string name = "Player";
		public int isNaming = 0;
		public int level = 1;
		public int exp = 0;
		public int gold = 3000;
		public int gem = 50;
		public int heart = 5;
		public int rankPoint = 0;
		public int bestRankPoint = 0;
		public int victoryCnt = 0;
		public int loseCnt = 0;
		public int repeatVictoryCnt = 0;
		public int bestRepeatVictoryCnt = 0;
		public int lostRepeatVictoryCnt = 0;	// the streak the last loss ended, for room/restoreRepeatVictoryCnt
		public int timeRewardTime = 0;		// unix seconds of the last time reward
		public int timeRewardCnt = 0;
		public int adRewardTime = 0;
		public int killCnt = 0;
		public int characterGachaCnt = 0;
		public int equipmentMaxCount = 30;	// the equipment capacity
		public int mountCharacterCsvId = 100;
		public Dictionary<int, int> characters = new Dictionary<int, int> { { 100, 1 } };	// csv id to count
		public List<OwnedItem> equips = new List<OwnedItem>
		{
			new OwnedItem { id = "e1", csvId = 1 },
			new OwnedItem { id = "e2", csvId = 2 },
			new OwnedItem { id = "e3", csvId = 1 },
		};
		public List<OwnedItem> pets = new List<OwnedItem>();
		public Dictionary<int, string> mountEquips = new Dictionary<int, string>();	// slot to equip id
		public string mountPetId = string.Empty;
		public HashSet<int> onceRewards = new HashSet<int>();
		public GameResult pendingResult;	// set by ReportEnd, taken by room/reward
		public int nextItemId = 4;
	}

	public class WebApi
	{
		public const int TimeRewardGold = 100;
		public const int AdRewardGold = 100;
		public const int TutorialRewardGold = 500;
		public const int QuestCharacter = 200;	// granted by the first victory

		public PlayerRecord Record = new PlayerRecord();
		// Names other players hold (code 4), compared without case.
		public HashSet<string> TakenNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "Taken", "Admin" };
		public Random Random = new Random();

		class Fail : Exception
		{
			public int code;

			public Fail(int code, string message) : base(message)
			{
				this.code = code;
			}
		}

		static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
		static readonly string[] grades = { "C", "B", "A", "A+", "S" };

		int port;
		string matchHost;
		int matchPort;
		HttpListener listener;
		HashSet<string> tickets = new HashSet<string>();

		Dictionary<string, int> consts = new Dictionary<string, int>();
		List<Dictionary<string, string>> characterTable, petTable;
		Dictionary<int, string> equipGrade = new Dictionary<int, string>();		// equip id to grade
		Dictionary<string, int> equipSellGold = new Dictionary<string, int>();		// grade to sell gold
		Dictionary<string, int> equipUpGold = new Dictionary<string, int>();		// "grade;level" to gold
		Dictionary<string, int> petUpGold = new Dictionary<string, int>();			// "petId;level" to gold
		SortedDictionary<int, int> timeRewardMinutes = new SortedDictionary<int, int>();
		Dictionary<int, int> rankPoints = new Dictionary<int, int>();
		Dictionary<int, int> itemGold = new Dictionary<int, int>();		// ready item id to gold

		public WebApi(int port, string matchHost, int matchPort)
		{
			this.port = port;
			this.matchHost = matchHost;
			this.matchPort = matchPort;
			foreach (var row in Table("const")) consts[row["key"]] = int.Parse(row["value"]);
			characterTable = Table("character");
			petTable = Table("pet");
			foreach (var row in Table("equip")) equipGrade[int.Parse(row["id"])] = row["grade"];
			foreach (var row in Table("equip_grade")) equipSellGold[row["grade"]] = int.Parse(row["sellGold"]);
			foreach (var row in Table("equip_level")) equipUpGold[row["grade"] + ";" + row["level"]] = int.Parse(row["upgradeGold"]);
			foreach (var row in Table("pet_level")) petUpGold[row["petId"] + ";" + row["level"]] = int.Parse(row["upgradeGold"]);
			foreach (var row in Table("time_reward_cnt")) timeRewardMinutes[int.Parse(row["cnt"])] = int.Parse(row["refreshMinute"]);
			foreach (var row in Table("rank")) rankPoints[int.Parse(row["rank"])] = int.Parse(row["rankPoint"]);
			foreach (var row in Table("item")) itemGold[int.Parse(row["id"])] = int.Parse(row["gold"]);
		}

		public void Start()
		{
			listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			Thread thread = new Thread(Serve);
			thread.IsBackground = true;
			thread.Name = "WebApi";
			thread.Start(listener);
		}

		public void Stop()
		{
			if (listener == null) return;
			listener.Close();
			listener = null;
		}

		// The game's end, as the match server learns it; the next room/reward pays it out.
		public void ReportEnd(int rank, int remainHp, int acquireSp, int killCnt)
		{
			lock (Record)
			{
				Record.pendingResult = new GameResult { rank = rank, remainHp = remainHp, acquireSp = acquireSp, killCnt = killCnt };
			}
		}

		// The ready items a game starts with, as the match server learns them: their gold is paid.
		public void ReportItems(int[] items)
		{
			lock (Record)
			{
				foreach (int id in items) Record.gold -= itemGold[id];
			}
		}

		void Serve(object state)
		{
			HttpListener l = (HttpListener)state;
			while (l.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = l.GetContext();
				}
				catch (Exception)
				{
					break;
				}
				string api = "?";
				string answer = Answer(context.Request.RawUrl, ref api);
				Console.WriteLine("web " + api + " -> " + answer);
				try
				{
					byte[] body = Encoding.UTF8.GetBytes(answer);
					context.Response.StatusCode = 200;
					context.Response.ContentType = "application/json; charset=utf-8";
					context.Response.ContentLength64 = body.Length;
					context.Response.OutputStream.Write(body, 0, body.Length);
					context.Response.Close();
				}
				catch (Exception)
				{
				}
			}
		}

		// The answer text for one request url (path and query, as sent).
		string Answer(string rawUrl, ref string api)
		{
			try
			{
				string path = rawUrl;
				string query = string.Empty;
				int q = rawUrl.IndexOf('?');
				if (q >= 0)
				{
					path = rawUrl.Substring(0, q);
					query = rawUrl.Substring(q + 1);
				}
				path = Uri.UnescapeDataString(path).Trim('/');
				int slash = path.IndexOf('/');
				string kind = slash < 0 ? path : path.Substring(0, slash);
				api = slash < 0 ? string.Empty : path.Substring(slash + 1);

				// p comes last and its json may hold '&', so it is everything after "p=".
				string p = "{}";
				int pAt = query.StartsWith("p=") ? 0 : query.IndexOf("&p=");
				if (pAt >= 0)
				{
					p = Uri.UnescapeDataString(query.Substring(pAt == 0 ? 2 : pAt + 3));
					query = query.Substring(0, pAt);
				}
				string ticket = null;
				foreach (string part in query.Split('&'))
				{
					if (part.StartsWith("ticket=")) ticket = Uri.UnescapeDataString(part.Substring(7));
				}
				JsonObject param;
				try
				{
					param = JsonNode.Parse(p) as JsonObject;
				}
				catch (JsonException)
				{
					param = null;
				}
				Need(param != null, 2, "bad json");

				JsonObject data;
				lock (Record)
				{
					if (kind == "public" && api == "auth/login")
					{
						data = Login(param);
					}
					else
					{
						Need(kind == "ingame", 2, "unknown api");
						Need(ticket != null && tickets.Contains(ticket), 1, "unknown ticket");
						data = Call(api, param);
					}
				}
				return new JsonObject { ["data"] = data }.ToJsonString(jsonOptions);
			}
			catch (Fail e)
			{
				return FailText(e.code, e.Message);
			}
			catch (Exception e)
			{
				return FailText(2, e.Message);
			}
		}

		static string FailText(int code, string message)
		{
			return new JsonObject { ["fail"] = new JsonObject { ["code"] = code, ["message"] = message } }.ToJsonString(jsonOptions);
		}

		JsonObject Call(string api, JsonObject p)
		{
			switch (api)
			{
				case "auth/user": return ChangeUser(p);
				case "auth/changeName": return ChangeName(p);
				case "lobby/getTimeReward": return TimeReward();
				case "lobby/getAdReward": return AdReward();
				case "lobby/getOnceReward": return OnceReward(p);
				case "room/match": return new JsonObject { ["roomServer"] = new JsonObject { ["host"] = matchHost, ["port"] = matchPort } };
				case "room/join": return new JsonObject { ["room"] = new JsonObject { ["host"] = matchHost, ["port"] = matchPort, ["isStart"] = false, ["userCnt"] = 0 } };
				case "room/reward": return Reward();
				case "room/restoreRepeatVictoryCnt": return Restore(p);
				case "character/mount": return CharMount(p);
				case "character/gacha": return Gacha();
				case "character/buy": return CharBuy(p);
				case "equip/mount": return EquipMount(p);
				case "equip/sell": return EquipSell(p);
				case "equip/upgrade": return EquipUpgrade(p);
				case "pet/buy": return PetBuy(p);
				case "pet/mount": return PetMount(p);
				case "pet/upgrade": return PetUpgrade(p);
				case "pet/sell": return PetSell(p);
			}
			throw new Fail(2, "unknown api " + api);
		}

		#region auth
		// p {"channelType":0,"channelRefId":"<id or empty>"}; an empty id gets a new one.
		JsonObject Login(JsonObject p)
		{
			PlayerRecord r = Record;
			string refId = Str(p, "channelRefId", string.Empty);
			if (refId != string.Empty) r.channelRefId = refId;
			else if (r.channelRefId == string.Empty) r.channelRefId = "local" + Guid.NewGuid().ToString("N").Substring(0, 12);
			r.channelType = Int(p, "channelType", 0);
			string ticket = Guid.NewGuid().ToString("N");
			tickets.Add(ticket);
			JsonArray characters = new JsonArray();
			foreach (var c in r.characters) characters.Add(CharJson(c.Key));
			JsonArray equips = new JsonArray();
			foreach (OwnedItem e in r.equips) equips.Add(EquipJson(e));
			JsonArray pets = new JsonArray();
			foreach (OwnedItem e in r.pets) pets.Add(PetJson(e));
			// Each login is its own player in a match: its srl is its ticket, as the match server knows it.
			JsonObject user = UserJson();
			user["srl"] = ticket;
			return new JsonObject { ["ticket"] = ticket, ["time"] = Now(), ["user"] = user, ["characters"] = characters, ["equips"] = equips, ["pets"] = pets };
		}

		JsonObject UserJson()
		{
			PlayerRecord r = Record;
			JsonObject slots = new JsonObject();
			foreach (var s in r.mountEquips) slots[s.Key.ToString()] = s.Value;
			return new JsonObject
			{
				["srl"] = r.srl, ["channelType"] = r.channelType, ["channelRefId"] = r.channelRefId,
				["name"] = r.name, ["isNaming"] = r.isNaming, ["level"] = r.level, ["exp"] = r.exp,
				["gold"] = r.gold, ["gem"] = r.gem, ["heart"] = r.heart,
				["rankPoint"] = r.rankPoint, ["bestRankPoint"] = r.bestRankPoint,
				["victoryCnt"] = r.victoryCnt, ["loseCnt"] = r.loseCnt,
				["repeatVictoryCnt"] = r.repeatVictoryCnt, ["bestRepeatVictoryCnt"] = r.bestRepeatVictoryCnt,
				["timeRewardTime"] = r.timeRewardTime, ["timeRewardCnt"] = r.timeRewardCnt, ["adRewardTime"] = r.adRewardTime,
				["killCnt"] = r.killCnt, ["characterGachaCnt"] = r.characterGachaCnt, ["equipmentMaxCount"] = r.equipmentMaxCount,
				["mountCharacterCsvId"] = r.mountCharacterCsvId, ["mountPetId"] = r.mountPetId, ["mountEquips"] = slots,
			};
		}

		// p {"channelType":1,"channelRefId":"<social id>"}: the account moves to that sign-in.
		JsonObject ChangeUser(JsonObject p)
		{
			string refId = Str(p, "channelRefId");
			Need(refId != string.Empty, 2, "empty channelRefId");
			Record.channelType = Int(p, "channelType");
			Record.channelRefId = refId;
			return new JsonObject { ["user"] = UserJson() };
		}

		// p {"name":"..."}: the first name is free, later ones cost NICK_CHANGE_GOLD.
		JsonObject ChangeName(JsonObject p)
		{
			PlayerRecord r = Record;
			string name = Str(p, "name");
			// As SubUtil.CheckNickname: letters and digits only, up to twelve.
			Need(name.Length > 0 && name.Length <= 12 && name.All(char.IsLetterOrDigit), 3, "bad nickname");
			Need(!TakenNames.Contains(name), 4, "nickname taken");
			int cost = r.isNaming == 1 ? Const("NICK_CHANGE_GOLD") : 0;
			Need(r.gold >= cost, 5, "not enough gold");
			r.gold -= cost;
			r.name = name;
			r.isNaming = 1;
			return new JsonObject { ["user"] = new JsonObject { ["name"] = r.name, ["isNaming"] = r.isNaming, ["gold"] = r.gold } };
		}
		#endregion

		#region lobby
		// Due as slobby_sceneMaker.SecondsUpdate counts it: lastTimeReward + ExpTable.GetTimeRewardTime(cnt).
		JsonObject TimeReward()
		{
			PlayerRecord r = Record;
			long now = Now();
			Need(now - r.timeRewardTime >= TimeRewardSeconds(r.timeRewardCnt), 7, "time reward not due yet");
			r.timeRewardTime = (int)now;
			r.timeRewardCnt++;
			r.gold += TimeRewardGold;
			JsonObject data = new JsonObject { ["rewardGold"] = TimeRewardGold, ["userGold"] = r.gold, ["timeRewardTime"] = r.timeRewardTime, ["timeRewardCnt"] = r.timeRewardCnt };
			return Quests(data);
		}

		// As ExpTable.GetTimeRewardTime: the first row whose cnt is at least this count; none gives 0.
		public int TimeRewardSeconds(int cnt)
		{
			foreach (var row in timeRewardMinutes)
			{
				if (cnt <= row.Key) return row.Value * 60;
			}
			return 0;
		}

		// Once every AD_REWARD_TERM_SECONDS.
		JsonObject AdReward()
		{
			PlayerRecord r = Record;
			long now = Now();
			Need(now - r.adRewardTime >= Const("AD_REWARD_TERM_SECONDS"), 7, "ad reward not due yet");
			r.adRewardTime = (int)now;
			r.gold += AdRewardGold;
			return Quests(new JsonObject { ["rewardGold"] = AdRewardGold, ["userGold"] = r.gold, ["adRewardTime"] = r.adRewardTime });
		}

		// p {"id":1}: the tutorial's reward, once.
		JsonObject OnceReward(JsonObject p)
		{
			PlayerRecord r = Record;
			int id = Int(p, "id");
			Need(id == 1, 2, "unknown reward " + id);
			Need(!r.onceRewards.Contains(id), 8, "reward already received");
			r.onceRewards.Add(id);
			r.gold += TutorialRewardGold;
			return Quests(new JsonObject { ["rewardGold"] = TutorialRewardGold, ["userGold"] = r.gold });
		}
		#endregion

		#region room
		// p {"srl":"<game>"}: pays out the reported result (ReportEnd), or a 4th place.
		JsonObject Reward()
		{
			PlayerRecord r = Record;
			GameResult g = r.pendingResult ?? new GameResult();
			r.pendingResult = null;
			bool win = g.rank == 1;
			if (win)
			{
				r.victoryCnt++;
				r.repeatVictoryCnt++;
				r.bestRepeatVictoryCnt = Math.Max(r.bestRepeatVictoryCnt, r.repeatVictoryCnt);
				r.lostRepeatVictoryCnt = 0;
			}
			else
			{
				r.loseCnt++;
				if (r.repeatVictoryCnt > 0) r.lostRepeatVictoryCnt = r.repeatVictoryCnt;
				r.repeatVictoryCnt = 0;
			}
			int points = rankPoints.TryGetValue(g.rank, out int v) ? v : 0;
			// As User.GameEndSetReward: rank points + hp + 100 a kill + sp + 500 a streak win.
			int score = points + g.remainHp + g.killCnt * 100 + g.acquireSp + (win ? r.repeatVictoryCnt * 500 : 0);
			int rewardGold = points + g.acquireSp;
			r.rankPoint += score;
			r.bestRankPoint = Math.Max(r.bestRankPoint, score);
			r.killCnt += g.killCnt;
			r.gold += rewardGold;
			JsonObject user = new JsonObject
			{
				["gold"] = r.gold, ["rankPoint"] = r.rankPoint, ["bestRankPoint"] = r.bestRankPoint,
				["victoryCnt"] = r.victoryCnt, ["loseCnt"] = r.loseCnt, ["killCnt"] = r.killCnt,
				["repeatVictoryCnt"] = r.repeatVictoryCnt, ["bestRepeatVictoryCnt"] = r.bestRepeatVictoryCnt,
			};
			return Quests(new JsonObject { ["rank"] = g.rank, ["score"] = score, ["rewardGold"] = rewardGold, ["user"] = user });
		}

		// p {"act":1} pays RESTORE_REPEAT_VICTORY_CNT_GOLD, {"act":2} watched an ad.
		JsonObject Restore(JsonObject p)
		{
			PlayerRecord r = Record;
			int act = Int(p, "act");
			Need(act == 1 || act == 2, 2, "act must be 1 or 2");
			Need(r.lostRepeatVictoryCnt > 0, 11, "no victory streak to restore");
			int cost = act == 1 ? Const("RESTORE_REPEAT_VICTORY_CNT_GOLD") : 0;
			Need(r.gold >= cost, 5, "not enough gold");
			r.gold -= cost;
			r.repeatVictoryCnt = r.lostRepeatVictoryCnt;
			r.lostRepeatVictoryCnt = 0;
			return new JsonObject { ["user"] = new JsonObject { ["repeatVictoryCnt"] = r.repeatVictoryCnt, ["gold"] = r.gold } };
		}
		#endregion

		#region character
		// p {"csvId":N}: an owned character.
		JsonObject CharMount(JsonObject p)
		{
			int csvId = Int(p, "csvId");
			Need(Record.characters.ContainsKey(csvId), 9, "character not owned");
			Record.mountCharacterCsvId = csvId;
			return new JsonObject { ["mountCharacterCsvId"] = csvId };
		}

		// p {}: CHARACTER_GACHA_GOLD for a character drawn by rate; a drawn one owned already counts up.
		JsonObject Gacha()
		{
			PlayerRecord r = Record;
			int cost = Const("CHARACTER_GACHA_GOLD");
			Need(r.gold >= cost, 5, "not enough gold");
			var pool = characterTable.Where(c => int.Parse(c["id"]) != QuestCharacter && int.Parse(c["rate"]) > 0).ToList();
			int roll = Random.Next(pool.Sum(c => int.Parse(c["rate"])));
			int csvId = 0;
			foreach (var c in pool)
			{
				csvId = int.Parse(c["id"]);
				roll -= int.Parse(c["rate"]);
				if (roll < 0) break;
			}
			r.gold -= cost;
			r.characterGachaCnt++;
			r.characters[csvId] = r.characters.GetValueOrDefault(csvId) + 1;
			JsonObject user = new JsonObject { ["gold"] = r.gold, ["characterGachaCnt"] = r.characterGachaCnt };
			return Quests(new JsonObject { ["character"] = CharJson(csvId), ["user"] = user });
		}

		// p {"csvId":N}: after the store's purchase; only characters with a cash price, once.
		JsonObject CharBuy(JsonObject p)
		{
			int csvId = Int(p, "csvId");
			var row = characterTable.FirstOrDefault(c => int.Parse(c["id"]) == csvId);
			Need(row != null && float.Parse(row["buyCashGoogle"], System.Globalization.CultureInfo.InvariantCulture) > 0 && float.Parse(row["buyCashApple"], System.Globalization.CultureInfo.InvariantCulture) > 0, 2, "character not for sale");
			Need(!Record.characters.ContainsKey(csvId), 8, "character already owned");
			Record.characters[csvId] = 1;
			return Quests(new JsonObject { ["character"] = CharJson(csvId) });
		}

		JsonObject CharJson(int csvId)
		{
			return new JsonObject { ["characterCsvId"] = csvId, ["cnt"] = Record.characters[csvId] };
		}

		// Quests the server clears: the first victory grants QuestCharacter.
		JsonObject Quests(JsonObject data)
		{
			PlayerRecord r = Record;
			if (r.victoryCnt >= 1 && !r.characters.ContainsKey(QuestCharacter) && characterTable.Any(c => int.Parse(c["id"]) == QuestCharacter))
			{
				r.characters[QuestCharacter] = 1;
				data["clearQuest"] = new JsonObject { ["characters"] = new JsonArray(new JsonObject { ["characterCsvId"] = QuestCharacter }) };
			}
			return data;
		}
		#endregion

		#region equip
		// p {"slot":{"0":"<id>",...}}: the whole set of mounted pieces.
		JsonObject EquipMount(JsonObject p)
		{
			JsonObject slot = p["slot"] as JsonObject;
			Need(slot != null, 2, "no slot");
			Dictionary<int, string> mounts = new Dictionary<int, string>();
			foreach (var s in slot)
			{
				Need(int.TryParse(s.Key, out int index) && s.Value is JsonValue, 2, "bad slot " + s.Key);
				string id = s.Value.ToString();
				Owned(Record.equips, id, "equip");
				mounts[index] = id;
			}
			Record.mountEquips = mounts;
			JsonObject answer = new JsonObject();
			foreach (var s in mounts) answer[s.Key.ToString()] = s.Value;
			return new JsonObject { ["mountEquips"] = answer };
		}

		// p {"sellGold":N,"ids":["<id>",...]}: the gold is the equip_grade sellGold of each piece.
		JsonObject EquipSell(JsonObject p)
		{
			PlayerRecord r = Record;
			JsonArray ids = p["ids"] as JsonArray;
			Need(ids != null && ids.Count > 0, 2, "no ids");
			List<OwnedItem> sold = new List<OwnedItem>();
			int gold = 0;
			foreach (JsonNode node in ids)
			{
				OwnedItem e = Owned(r.equips, node?.ToString(), "equip");
				Need(!r.mountEquips.ContainsValue(e.id), 12, "equip " + e.id + " is mounted");
				if (sold.Contains(e)) continue;
				sold.Add(e);
				gold += equipSellGold[equipGrade[e.csvId]];
			}
			JsonArray removed = new JsonArray();
			foreach (OwnedItem e in sold)
			{
				r.equips.Remove(e);
				removed.Add(e.id);
			}
			r.gold += gold;
			return new JsonObject { ["userGold"] = r.gold, ["sellGold"] = gold, ["removeEquipIds"] = removed };
		}

		// p {"equipId":"<id>","materialEquipId":"<id>"}: as equip_sceneMaker, the price is the target's
		// equip_level upgradeGold and the rate EQUIP_GRADE_GAP{target grade - material grade}_UPGRADE_RATE.
		// The material is used up either way.
		JsonObject EquipUpgrade(JsonObject p)
		{
			PlayerRecord r = Record;
			OwnedItem e = Owned(r.equips, Str(p, "equipId"), "equip");
			OwnedItem m = Owned(r.equips, Str(p, "materialEquipId"), "material");
			Need(e != m, 2, "material is the equip itself");
			Need(!r.mountEquips.ContainsValue(m.id), 12, "material is mounted");
			string grade = equipGrade[e.csvId];
			int maxLevel = equipUpGold.Keys.Count(k => k.StartsWith(grade + ";"));
			Need(e.level < maxLevel, 10, "equip at top level");
			int cost = equipUpGold[grade + ";" + e.level];
			Need(r.gold >= cost, 5, "not enough gold");
			int gap = Math.Max(0, GradeNum(grade) - GradeNum(equipGrade[m.csvId]));
			int rate = consts.GetValueOrDefault("EQUIP_GRADE_GAP" + gap + "_UPGRADE_RATE");
			bool success = Random.Next(100) < rate;
			r.gold -= cost;
			r.equips.Remove(m);
			if (success) e.level++;
			return new JsonObject { ["userGold"] = r.gold, ["isSuccess"] = success, ["rate"] = rate, ["removeEquipId"] = m.id, ["equip"] = EquipJson(e) };
		}

		static JsonObject EquipJson(OwnedItem e)
		{
			return new JsonObject { ["_id"] = e.id, ["equipCsvId"] = e.csvId, ["level"] = e.level };
		}

		static int GradeNum(string grade)
		{
			return Array.IndexOf(grades, grade.Trim()) + 1;
		}
		#endregion

		#region pet
		// p {"csvId":N,"resourceType":1|2}: 1 pays the pet's gem price, 2 its gold price (needs its needLevel).
		JsonObject PetBuy(JsonObject p)
		{
			PlayerRecord r = Record;
			int csvId = Int(p, "csvId");
			int resourceType = Int(p, "resourceType");
			var row = petTable.FirstOrDefault(c => int.Parse(c["id"]) == csvId);
			Need(row != null, 2, "unknown pet " + csvId);
			Need(resourceType == 1 || resourceType == 2, 2, "resourceType must be 1 or 2");
			Need(!r.pets.Any(e => e.csvId == csvId), 8, "pet already owned");
			if (resourceType == 1)
			{
				Need(r.gem >= int.Parse(row["gem"]), 6, "not enough gems");
				r.gem -= int.Parse(row["gem"]);
			}
			else
			{
				Need(r.level >= int.Parse(row["needLevel"]), 2, "level too low to pay in gold");
				Need(r.gold >= int.Parse(row["gold"]), 5, "not enough gold");
				r.gold -= int.Parse(row["gold"]);
			}
			OwnedItem pet = new OwnedItem { id = "p" + r.nextItemId++, csvId = csvId };
			r.pets.Add(pet);
			return new JsonObject { ["user"] = new JsonObject { ["gold"] = r.gold, ["gem"] = r.gem }, ["pet"] = PetJson(pet) };
		}

		// p {"id":"<pet id>"}
		JsonObject PetMount(JsonObject p)
		{
			Record.mountPetId = Owned(Record.pets, Str(p, "id"), "pet").id;
			return new JsonObject { ["mountPetId"] = Record.mountPetId };
		}

		// p {"id":"<pet id>"}: pet_level upgradeGold of its level, up to the table's top level.
		JsonObject PetUpgrade(JsonObject p)
		{
			PlayerRecord r = Record;
			OwnedItem pet = Owned(r.pets, Str(p, "id"), "pet");
			int maxLevel = petUpGold.Keys.Count(k => k.StartsWith(pet.csvId + ";"));
			Need(pet.level < maxLevel, 10, "pet at top level");
			int cost = petUpGold[pet.csvId + ";" + pet.level];
			Need(r.gold >= cost, 5, "not enough gold");
			r.gold -= cost;
			pet.level++;
			return new JsonObject { ["userGold"] = r.gold, ["pet"] = PetJson(pet) };
		}

		// p {"id":"<pet id>","sellGold":N}: as PetOwn.GetSellPrice, the gold price and every upgrade paid.
		JsonObject PetSell(JsonObject p)
		{
			PlayerRecord r = Record;
			OwnedItem pet = Owned(r.pets, Str(p, "id"), "pet");
			int gold = int.Parse(petTable.First(c => int.Parse(c["id"]) == pet.csvId)["gold"]);
			for (int level = 1; level < pet.level; ++level) gold += petUpGold[pet.csvId + ";" + level];
			r.pets.Remove(pet);
			if (r.mountPetId == pet.id) r.mountPetId = string.Empty;
			r.gold += gold;
			return new JsonObject { ["userGold"] = r.gold, ["sellGold"] = gold, ["removePetId"] = pet.id };
		}

		static JsonObject PetJson(OwnedItem e)
		{
			return new JsonObject { ["_id"] = e.id, ["petCsvId"] = e.csvId, ["level"] = e.level };
		}
		#endregion

		#region helpers
		static long Now()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		}

		static void Need(bool condition, int code, string message)
		{
			if (!condition) throw new Fail(code, message);
		}

		int Const(string key)
		{
			Need(consts.ContainsKey(key), 2, "no const " + key);
			return consts[key];
		}

		static OwnedItem Owned(List<OwnedItem> items, string id, string what)
		{
			OwnedItem item = items.FirstOrDefault(e => e.id == id);
			Need(item != null, 9, what + " " + id + " not owned");
			return item;
		}

		// A parameter as text or number; a missing one is code 2 unless a fallback is given.
		static string Str(JsonObject p, string key, string fallback = null)
		{
			JsonNode node = p[key];
			Need(node != null || fallback != null, 2, "missing " + key);
			return node == null ? fallback : node.ToString();
		}

		static int Int(JsonObject p, string key, int? fallback = null)
		{
			string text = Str(p, key, fallback?.ToString());
			Need(double.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double value), 2, "bad " + key);
			return (int)value;
		}

		// A ';'-separated table from Csv/ beside the program (or the project's Resources/Csv above it).
		static List<Dictionary<string, string>> Table(string name)
		{
			string file = Path.Combine(AppContext.BaseDirectory, "Csv", name + ".csv");
			for (DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory); !File.Exists(file) && dir != null; dir = dir.Parent)
			{
				file = Path.Combine(dir.FullName, "Resources", "Csv", name + ".csv");
			}
			string[] lines = File.ReadAllLines(file);
			string[] header = lines[0].Trim().Split(';');
			List<Dictionary<string, string>> rows = new List<Dictionary<string, string>>();
			foreach (string line in lines.Skip(1))
			{
				if (line.Trim() == string.Empty) continue;
				string[] cells = line.Trim().Split(';');
				Dictionary<string, string> row = new Dictionary<string, string>();
				for (int i = 0; i < header.Length && i < cells.Length; ++i) row[header[i].Trim()] = cells[i].Trim();
				rows.Add(row);
			}
			return rows;
		}
		#endregion
	}
}
