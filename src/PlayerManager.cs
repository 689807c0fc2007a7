/*
 * Keeps the logged-in player's state in one lazily created shared instance: currency, level and
 * experience, win and loss counts, owned characters, equipment and pets, and a stack of scene
 * steps. Server responses arrive as JSON text in the Parse methods. Most of them first pass the
 * result to SubUtil.FailCheckLog and return false without touching the state on failure; otherwise
 * they overwrite fields from the response and return true. ParseCharacterData, ParsePetData and
 * ParseEquipData pick the current character, pet and equipped items from curMountChar, petId and
 * saveEquipedMap, which only ParseLoginData fills, so login has to be parsed first. Gold is split
 * across the server total, a pending gain applied by GoldAdderCalc, and a spent amount that
 * GetGold subtracts.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Net.Json;

public class PlayerManager {

	/// <summary>
	/// The single shared instance, created on the first GetInst call and never reset here.
	/// </summary>
	private static PlayerManager instance = null;

	// 以下、プレイヤー情報
	private string ticket;
	/// <summary>
	/// Server user key from "srl" at login; also becomes the local User's m_srl.
	/// </summary>
	private string id;
	/// <summary>
	/// Read from channelRefId at login and exposed through the channelRefId property; it is saved
	/// to PlayerPrefs only when channelType is 0.
	/// </summary>
	private string localId;
	/// <summary>
	/// Display name; starts as a fixed placeholder until ParseLoginData or SetNick replaces it.
	/// </summary>
	private string showId;

	private bool isIOS;
	private int level;
	/// <summary>
	/// Server gold total; the spendable amount GetGold reports is this minus usedGold.
	/// </summary>
	private int gold;
	private int gem;
	private int heart;
	private int exp;
	/// <summary>
	/// Cache written by each GetExpMax call.
	/// </summary>
	private int maxExp;
	private int totalScore;
	private int bestScore;
	int equipmentMaxCount;
	/// <summary>
	/// Together with loseCount this gives the total game count that drives the reviewStep
	/// preference in ParseRewardData.
	/// </summary>
	int winCount = 0;
	int loseCount;
	public int multiKillCount;
	string petId;
	private string subId;
	
	/// <summary>
	/// Pending gold gain set by the reward parses and folded into gold by GoldAdderCalc.
	/// </summary>
	int addGold;
	/// <summary>
	/// Set only through SetGoldReducer and subtracted in GetGold; it is never folded into gold
	/// here.
	/// </summary>
	int usedGold;
	
	// 以下、プレイヤー関連
	private List<string> stepList;				// シーン遷移ステップ
	private int loopCount;
	private int repeatCount;
	private int bestRepeatCount;
	private bool inValidPath;
	private int expReq;
	private int playCount;
	private int continueCount;
	private bool isNamed;
	private int lastTimeReward;
	private int timeRewardCount;
	private int killCount;
	private int lastAdReward;
	/// <summary>
	/// Loaded from characterGachaCnt at login and raised by one for each ParseShopBuyData call, for
	/// the pick-count quest check.
	/// </summary>
	private int gachaCount;

	/// <summary>
	/// AddCharOwn skips a character csv id that is already present, but ParseCharacterData adds
	/// each server entry as given.
	/// </summary>
	private List<CharacterOwn> characterList;
	private CharacterOwn curCharacter;
	/// <summary>
	/// Csv id of the character mounted at login; ParseCharacterData uses it to choose curCharacter.
	/// </summary>
	private int curMountChar;
	private List<EquipmentOwn> equipmentList;
	/// <summary>
	/// Keyed by pet csv id, while petIdMap holds the same PetOwn objects keyed by server _id;
	/// Dictionary.Add throws on a repeated key in either map.
	/// </summary>
	private Dictionary<int, PetOwn> petMap;
	private PetOwn curPet;
	/// <summary>
	/// Equipped items keyed by slot (kind) id.
	/// </summary>
	private Dictionary<int, EquipmentOwn> equipedMap;
	/// <summary>
	/// Slot number to equipment _id from the login mountEquips object; ParseEquipData rebuilds
	/// equipedMap from it.
	/// </summary>
	private Dictionary<int, string> saveEquipedMap;
	/// <summary>
	/// Server _id to EquipmentOwn, holding the same objects as equipmentList.
	/// </summary>
	private Dictionary<string, EquipmentOwn> equipmentMap;
	private Dictionary<string, PetOwn> petIdMap;
	
	/// <summary>
	/// Csv ids of characters granted by cleared quests; ParseQuestData appends to it and nothing
	/// here clears it.
	/// </summary>
	private List<int> questList;
	
	
	public int shopGachaSeq = 0;
	public bool isQuated = false;
	public int withdrawSeq = 0;
	public int maxMultiKillCount;
	public string extraInfo;
	public bool IS_GPGS_AUTHENTICATED;	// signed in to Google Play Games (slobby_sceneMaker)
	public bool IS_SINGLE_PLAY;			// the game is played alone against computer players, driven locally
	public bool lastIsSinglePlay;		// IS_SINGLE_PLAY when the last game started
	public int lastMatchUserCount;		// the room's user count when the last game started
	public int lastGameRank;
	public int spCount;					// sp acquired in the last game
	public int revivalCnt;				// the victory streak the last loss ended, offered for revival
	public string countryCode = string.Empty;	// no server answer carries the player's country
	
	/// <summary>
	/// Set by ParseShopBuySpecial and reset to 0 by ClearSpecialItem.
	/// </summary>
	private int specialItemId;
	/// <summary>
	/// Backs the WithdrawSeq property; it is a separate field from the public withdrawSeq, and
	/// nothing links the two.
	/// </summary>
	private int withdrawSeqValue;

	/// <summary>
	/// Calls GetInst on ExpTable and ConstManager and runs SubUtil.SetupCountryProb, then allocates
	/// every collection, so none of them is null from the start.
	/// </summary>
	public PlayerManager() {
		ExpTable.GetInst();
		ConstManager.GetInst();
		SubUtil.SetupCountryProb();
		
		characterList = new List<CharacterOwn>();
		equipmentList = new List<EquipmentOwn>();
		petMap = new Dictionary<int, PetOwn>();
		equipedMap = new Dictionary<int, EquipmentOwn>();
		saveEquipedMap = new Dictionary<int, string>();
		equipmentMap = new Dictionary<string, EquipmentOwn>();
		petIdMap = new Dictionary<string, PetOwn>();
		stepList = new List<string>();
		questList = new List<int>();
		petId = string.Empty;
		showId = "게스트";
	}

	public static PlayerManager GetInst() {
		if( instance == null ) instance = new PlayerManager();
		return instance;
	}
	
	// --------------------------------------------------------------------
	// 以下、取得APIレスポンス処理

	public void SetTicket(string ticket) {
		this.ticket = ticket;
	}

	public string GetTicket() {
		return ticket;
	}
	
	public string channelRefId {
		get { return localId;}
		set { localId = value;}
	}

	public bool IsIOS {
		get { return isIOS;}
		set { isIOS = value;}
	}

	/// <summary>
	/// The newest step sits at index 0. A push equal to the current top is ignored, so pushing "A",
	/// "B", "B" leaves ["B", "A"].
	/// </summary>
	public void PushSceneStep(string nextStep) {
		if( stepList.Count > 0 && stepList[0] == nextStep) {
			return;
		}
		stepList.Insert(0, nextStep);
	}
	
	public void ClearSceneStep() {
		stepList.Clear();
	}
	
	public int RepeatCount {
		get { return repeatCount;}
		set { repeatCount = value;}
	}

	public int BestRepeatCount {
		get { return bestRepeatCount;}
		set { bestRepeatCount = value;}
	}
	
	/// <summary>
	/// Drops the current top and also removes and returns the step beneath it: ["C", "B", "A"]
	/// returns "B" and leaves ["A"]. With zero or one entry it returns an empty string and leaves
	/// the list unchanged.
	/// </summary>
	public string PopSceneStep() {
		if( stepList.Count <= 1 ) {
			return string.Empty;
		}
		
		var str = stepList[1];
		stepList.RemoveAt(0);
		stepList.RemoveAt(0);
		return str;
	}

	public int LoopCount {
		get { return loopCount;}
		set { loopCount = value;}
	}
	
	public bool InValidPath {
		get { return inValidPath;}
		set { inValidPath = value;}
	}
	
	public int WithdrawSeq {
		get { return withdrawSeqValue;}
		set { withdrawSeqValue = value;}
	}
	
	public int ExpReq {
		get { return expReq;}
		set { expReq = value;}
	}
	
	public int PlayCount {
		get { return playCount;}
		set { playCount = value;}
	}
	
	public int ContinueCount {
		get { return continueCount;}
		set { continueCount = value;}
	}
	
	public string GetId() {
		return id;
	}
	
	public string GetShowName() {
		return showId;
	}
	
	public int GetLevel() {
		return level;
	}
	
	/// <summary>
	/// Pending addGold is not included; with gold 1000 and usedGold 300 this returns 700.
	/// </summary>
	public int GetGold() {
		return gold - usedGold;
	}
	
	public int GetGem() {
		return gem;
	}
	
	public int GetHeart() {
		return heart;
	}
	
	public int GetExp() {
		return exp;
	}
	
	public int GetTotalScore() {
		return totalScore;
	}
	
	public int GetBestScore() {
		return bestScore;
	}
	
	public void SetBestScore(int score) {
		bestScore = score;
	}

	/// <summary>
	/// Looked up from ExpTable for the current level on every call, so it follows level changes
	/// made by OffsetExp.
	/// </summary>
	public int GetExpMax() {
		maxExp = ExpTable.GetInst().GetPlayerExp(level);
		return maxExp;
	}

	public List<int> questCharacterList { get {return questList;}} 
	
	public void SetCurCharacter(CharacterOwn charOwn) {
		curCharacter = charOwn;
	}

	/// <summary>
	/// Looks the pet up in petMap by its csv id, so a pet that is not owned makes the indexer throw
	/// KeyNotFoundException.
	/// </summary>
	public void SetCurPet(Pet pet) {
		if( pet == null ) {
			curPet = null;
		} else {
			curPet = petMap[pet.GetId()];
		}
	}
	
	/// <summary>
	/// Returns null when nothing is equipped in that slot.
	/// </summary>
	public EquipmentOwn GetEquiped(int kindId) {
		if(equipedMap.ContainsKey(kindId))
			return equipedMap[kindId];
		
		return null;
	}

	/// <summary>
	/// Changes the server total directly, bypassing addGold and usedGold.
	/// </summary>
	public void OffsetGold(int diff) {
		gold += diff;
	}
	
	/// <summary>
	/// Raises the level at most once per call. At level 3 with exp 90, a max of 100 and diff 30,
	/// exp becomes 120, then level 4 with exp 20, and it returns true. At the max level the diff is
	/// discarded.
	/// </summary>
	public bool OffsetExp(int diff) {
		
		var maxLevel = ExpTable.GetInst().GetPlayerMaxLevel();
		
		// 限界LVなら何もしない
		if(level == maxLevel)
			return false;
		
		exp += diff;
		
		var maxExp = GetExpMax();
		if(exp >= maxExp) {
			level++;
			exp -= maxExp;
			return true;
		}
		
		return false;
	}
	
	public void ClearSpecialItem() {
		specialItemId = 0;
	}
	
	public void OffsetTotalScore(int diff) {
		totalScore += diff;
	}

	public int GetSpecialItemId() {
		return specialItemId;
	}

	public PetOwn GetCurPet() {
		return curPet;
	}

	public Dictionary<int, PetOwn> GetPetMap() {
		return petMap;
	}

	public Dictionary<int, EquipmentOwn> GetEquipedMap() {
		return equipedMap;
	}

	/// <summary>
	/// Parses the error body only so FailCheckLog can handle it; no player state changes.
	/// </summary>
	public void WebRequestNetError(WWW www, string hostType) {
		var parser = new JsonTextParser();
		var data = (JsonObjectCollection)parser.Parse(www.text);
		if(SubUtil.FailCheckLog(data)) return;
	}
	
	public void WebRequestError(WWW www, string hostType) {
	}
	
	/// <summary>
	/// Overwrites gold and gem with the server totals; addGold and usedGold are left as they are.
	/// </summary>
	public bool ParseShopBuySpecial(string jsonText) {
		
		var parser = new JsonTextParser();
		var json = (JsonObjectCollection)parser.Parse(jsonText);
		
		if(SubUtil.FailCheckLog(json)) return false;
		var data = (JsonObjectCollection)json["data"];
		var user = (JsonObjectCollection)data["user"];
		
		gold = int.Parse(user["gold"].GetValue().ToString());
		gem = int.Parse(user["gem"].GetValue().ToString());
		
		specialItemId = int.Parse(data["specialItemCsvId"].GetValue().ToString());
		
		return true;
	}
	
	public bool ParseShopBuyGem(string jsonText) {
		
		var parser = new JsonTextParser();
		var json = (JsonObjectCollection)parser.Parse(jsonText);
		if(SubUtil.FailCheckLog(json)) return false;
		var data = (JsonObjectCollection)json["data"];
		var user = (JsonObjectCollection)data["user"];
		gem = int.Parse(user["gem"].GetValue().ToString());
		
		return true;
	}
	
	/// <summary>
	/// idx stays 0 on failure. The gacha counter is raised and the quest check is run before the
	/// character is updated. An owned character only gets its count replaced by the server's count.
	/// </summary>
	public bool ParseShopBuyData(string jsonText, out int idx) {
		MonoBehaviour.print(jsonText);
		idx = 0;
		var parser = new JsonTextParser();
		var json = (JsonObjectCollection)parser.Parse(jsonText);
		if(SubUtil.FailCheckLog(json)) return false;
		var data = (JsonObjectCollection)json["data"];
		var character = (JsonObjectCollection)data["character"];
		var charCsvId = int.Parse(character["characterCsvId"].GetValue().ToString());
		var charCount = int.Parse(character["cnt"].GetValue().ToString());
		
		// クエストチェック
		gachaCount++;
		QuestTable.GetInst().QuestCheckPickCnt(gachaCount);
		
		if(GetCharacterOwn(charCsvId) != null) {
			var charOwn = GetCharacterOwn(charCsvId);
			charOwn.count = charCount;
		} else {
			var newChOwn = new CharacterOwn(CharManager.GetInst().GetCharInfo(charCsvId), 1, 1);
			newChOwn.count = charCount;
			AddCharOwn(newChOwn);
		}
		
		// The caller receives the csv id of the character obtained.
		idx = charCsvId;
		
		ParseQuestData(data);
		
		return true;
	}
	
	/// <summary>
	/// Both arrays hold CharacterOwn string ids; RemoveCharacter skips ids it does not find.
	/// </summary>
	public bool ParseCharSellData(string jsonText) {
		var parser = new JsonTextParser();
		var json = (JsonObjectCollection)parser.Parse(jsonText);
		if(SubUtil.FailCheckLog(json)) return false;
		var data = (JsonObjectCollection)json["data"];
		gold = int.Parse(data["userGold"].GetValue().ToString());
		var cardIds = (JsonArrayCollection)data["removeCharacterCardIds"];
		foreach(var value in cardIds)
		{
			// Each element must be a JSON string value, or the cast throws InvalidCastException.
			var element = (JsonStringValue)value;
			RemoveCharacter(element.Value);
		}
		cardIds = (JsonArrayCollection)data["removeMaterialCardIds"];
		foreach(var value in cardIds)
		{
			var element = (JsonStringValue)value;

			RemoveCharacter(element.Value);
		}
		return true;
	}
	
	/// <summary>
	/// Only the victory streak is taken from this response.
	/// </summary>
	public bool ParseRevivalData(string jsonText) {
		var parser = new JsonTextParser();
		var json = (JsonObjectCollection)parser.Parse(jsonText);
		
		if(SubUtil.FailCheckLog(json)) return false;
		var data = (JsonObjectCollection)json["data"];
		var user = (JsonObjectCollection)data["user"];
		this.repeatCount = int.Parse(user["repeatVictoryCnt"].GetValue().ToString());
		return true;
	}
	
	/// <summary>
	/// Only checks the response for failure; no state changes here.
	/// </summary>
	public bool ParseCharMountData(string jsonText) {
		var parser = new JsonTextParser();
		var json = (JsonObjectCollection)parser.Parse(jsonText);
		
		if(SubUtil.FailCheckLog(json)) return false;
		
		return true;
	}
	
	/// <summary>
	/// If the csv id is already owned, AddCharOwn skips the new entry, so the existing count stays
	/// as it was.
	/// </summary>
	public bool ParseCharBuyData(string jsonText) {
		var parser = new JsonTextParser();
		var json = (JsonObjectCollection)parser.Parse(jsonText);
		if(SubUtil.FailCheckLog(json)) return false;
		var data = (JsonObjectCollection)json["data"];
		var character = (JsonObjectCollection)data["character"];
		var charCsvId = int.Parse(character["characterCsvId"].GetValue().ToString());
		var charCount = int.Parse(character["cnt"].GetValue().ToString());

		var newChOwn = new CharacterOwn(CharManager.GetInst().GetCharInfo(charCsvId), 1, 1);
		newChOwn.count = charCount;
		AddCharOwn(newChOwn);

		ParseQuestData(data);
		
		return true;
	}
	
	/// <summary>
	/// AddPetOwn throws if this pet's csv id or _id is already in the maps.
	/// </summary>
	public bool ParsePetBuyData(string jsonText) {
		
		MonoBehaviour.print(jsonText);
		
		var parser = new JsonTextParser();
		var json = (JsonObjectCollection)parser.Parse(jsonText);
		if(SubUtil.FailCheckLog(json)) return false;
		var data = (JsonObjectCollection)json["data"];
		var user = (JsonObjectCollection)data["user"];
		gold = int.Parse(user["gold"].GetValue().ToString());
		gem = int.Parse(user["gem"].GetValue().ToString());
		var pet = (JsonObjectCollection)data["pet"];
		var pId = pet["_id"].GetValue().ToString();
		var pCsvId = int.Parse(pet["petCsvId"].GetValue().ToString());
		var level = int.Parse(pet["level"].GetValue().ToString());
		AddPetOwn(PetManager.GetInst().GetPetInfo(pCsvId), pId, level);
		return true;
	}
	
	public bool ParsePetMountData(string jsonText) {
		var parser = new JsonTextParser();
		var json = (JsonObjectCollection)parser.Parse(jsonText);
		if(SubUtil.FailCheckLog(json)) return false;
		
		return true;
	}
	
	/// <summary>
	/// Gold itself is not overwritten; the gain is stored as addGold. With gold 500 and a server
	/// value of 650, addGold becomes 150 and gold stays 500 until GoldAdderCalc runs.
	/// </summary>
	public bool ParseRewardData(string jsonText) {
		var parser = new JsonTextParser();
		var json = (JsonObjectCollection)parser.Parse(jsonText);
		if(SubUtil.FailCheckLog(json)) return false;
		var data = (JsonObjectCollection)json["data"];
		var user = (JsonObjectCollection)data["user"];
		var newGold = int.Parse(user["gold"].GetValue().ToString());
		SetGoldAdder(newGold - gold);
		
		totalScore = int.Parse(user["rankPoint"].GetValue().ToString());
		loseCount = int.Parse(user["loseCnt"].GetValue().ToString());
		winCount = int.Parse(user["victoryCnt"].GetValue().ToString());
		
		ParseQuestData(data);
		
		// At exactly 5 total games reviewStep is set to 1. At exactly 15 it is reset to 1 only if
		// it is currently 3; any other count leaves it alone.
		if(winCount + loseCount == 5) {
			PlayerPrefs.SetInt("reviewStep", 1);
		} else if(winCount + loseCount == 15 && PlayerPrefs.GetInt("reviewStep") == 3) {
			PlayerPrefs.SetInt("reviewStep", 1);
		}
		
		return true;
	}
	
	public int GetTotalGameCount() {
		return loseCount + winCount;
	}
	
	/// <summary>
	/// Only checks the response for failure; no state changes here.
	/// </summary>
	public bool ParseEquipMountData(string jsonText) {
		var parser = new JsonTextParser();
		var json = (JsonObjectCollection)parser.Parse(jsonText);
		if(SubUtil.FailCheckLog(json)) return false;
		
		return true;
	}
	
	/// <summary>
	/// The pet is found by server _id in petIdMap, and an unknown id makes the indexer throw.
	/// </summary>
	public bool ParsePetUpData(string jsonText) {
		var parser = new JsonTextParser();
		var json = (JsonObjectCollection)parser.Parse(jsonText);
		if(SubUtil.FailCheckLog(json)) return false;
		var data = (JsonObjectCollection)json["data"];
		gold = int.Parse(data["userGold"].GetValue().ToString());
		var pet = (JsonObjectCollection)data["pet"];
		var id = pet["_id"].GetValue().ToString();
		var lv = int.Parse(pet["level"].GetValue().ToString());
		var own = petIdMap[id];
		own.SetLevel(lv);
		return true;
	}
	
	/// <summary>
	/// RemoveEquip also empties any slot that held a removed item.
	/// </summary>
	public bool ParseEquipSellData(string jsonText) {
		var parser = new JsonTextParser();
		var json = (JsonObjectCollection)parser.Parse(jsonText);
		if(SubUtil.FailCheckLog(json)) return false;
		var data = (JsonObjectCollection)json["data"];
		gold = int.Parse(data["userGold"].GetValue().ToString());
		var idCollection = (JsonArrayCollection)data["removeEquipIds"];
		foreach(var value in idCollection)
		{
			var element = (JsonStringValue)value;
			
			RemoveEquip(element.Value);
		}
		return true;
	}
	
	/// <summary>
	/// isSuccess is false until the response is read. The material equipment is removed whether or
	/// not the upgrade succeeded, and the level is set only on success.
	/// </summary>
	public bool ParseEquipUpData(string jsonText, out bool isSuccess) {
		isSuccess = false;
		var parser = new JsonTextParser();
		var json = (JsonObjectCollection)parser.Parse(jsonText);
		if(SubUtil.FailCheckLog(json)) return false;
		var data = (JsonObjectCollection)json["data"];
		gold = int.Parse(data["userGold"].GetValue().ToString());
		// The flag is the value's string form compared with "True"; any other form counts as
		// failure.
		isSuccess = data["isSuccess"].GetValue().ToString() == "True";
		var removeEquipId = data["removeEquipId"].GetValue().ToString();
		RemoveEquip(removeEquipId);
		
		if(isSuccess) {
			var equip = (JsonObjectCollection)data["equip"];
			var eId = equip["_id"].GetValue().ToString();
			var lv = int.Parse(equip["level"].GetValue().ToString());
			var own = equipmentMap[eId];
			own.SetLevel(lv);
		}
		return true;
	}
	
	/// <summary>
	/// The upgraded character is found by csv id, so a csv id that is not owned gives null and
	/// SetLevel throws NullReferenceException.
	/// </summary>
	public bool ParseCharUpData(string jsonText) {
		var parser = new JsonTextParser();
		var json = (JsonObjectCollection)parser.Parse(jsonText);
		if(SubUtil.FailCheckLog(json)) return false;
		var data = (JsonObjectCollection)json["data"];
		gold = int.Parse(data["userGold"].GetValue().ToString());
		var card = (JsonObjectCollection)data["characterCard"];
		var lv = int.Parse(card["level"].GetValue().ToString());
		var exp = int.Parse(card["exp"].GetValue().ToString());
		var upChar = GetCharacterOwn(int.Parse(card["characterCsvId"].GetValue().ToString()));
		upChar.SetLevel(lv);
		upChar.SetExp(exp);
		var cardIds = (JsonArrayCollection)data["removeCharacterCardIds"];
		foreach(var value in cardIds)
		{
			// Elements are read through GetValue().ToString() rather than cast, so any value type
			// works here.
			RemoveCharacter((value.GetValue()).ToString());
		}
		cardIds = (JsonArrayCollection)data["removeMaterialCardIds"];
		foreach(var value in cardIds)
		{
			RemoveCharacter((value.GetValue()).ToString());
		}
		return true;
	}
	
	public bool ParsePetSellData(string jsonText) {
		var parser = new JsonTextParser();
		var json = (JsonObjectCollection)parser.Parse(jsonText);
		if(SubUtil.FailCheckLog(json)) return false;
		var data = (JsonObjectCollection)json["data"];
		gold = int.Parse(data["userGold"].GetValue().ToString());
		var removePetId = data["removePetId"].GetValue().ToString();
		// RemovePet also clears curPet when the sold pet was the current one.
		RemovePet(removePetId);
		return true;
	}
	
	public bool ParsePetData(string jsonText) {
		// Both pet maps are rebuilt, and kept as they were when the response is a failure.
		var parser = new JsonTextParser();
		var json = (JsonObjectCollection)parser.Parse(jsonText);
		if(SubUtil.FailCheckLog(json)) return false;
		petMap.Clear();
		petIdMap.Clear();
		var data = (JsonObjectCollection)json["data"];
		var petsCollection = (JsonArrayCollection)data["pets"];
		foreach(var value in petsCollection)
		{
			var e = (JsonObjectCollection)value;
			var id = e["_id"].GetValue().ToString();
			var petCsvId = int.Parse(e["petCsvId"].GetValue().ToString());
			var level = int.Parse(e["level"].GetValue().ToString());
			var petOwn = AddPetOwn(PetManager.GetInst().GetPetInfo(petCsvId), id, level);
			
			// petId is the pet mounted at login (empty when none), so the current pet is the owned
			// one with that id.
			if(id == petId) {
				curPet = petOwn;
			}
		}
		return true;
	}
	
	/// <summary>
	/// Adds to both the list and the map (throwing on a repeated _id) and sets the new badge on the
	/// item.
	/// </summary>
	private void AddEquipOwn(EquipmentOwn e) {
		equipmentList.Add(e);
		equipmentMap.Add(e.GetId(), e);
		e.SetNewBadge(true);
	}
	/// <summary>
	/// Linear check by csv id; a character already owned is not added a second time.
	/// </summary>
	private void AddCharOwn(CharacterOwn c) {
		if(GetCharacterOwn(c.GetChar().GetId()) == null)
		{
			characterList.Add(c);
		}
	}
	
	/// <summary>
	/// Registers the same PetOwn under its csv id in petMap and its server _id in petIdMap.
	/// </summary>
	private PetOwn AddPetOwn(Pet p, string id, int level) {
		var petOwn = new PetOwn(p, level);
		petOwn.SetId(id);
		petMap.Add(p.GetId(), petOwn);
		petIdMap.Add(id, petOwn);
		return petOwn;
	}

	public bool ParseEquipData(string jsonText) {
		
		// The collections are rebuilt, and kept as they were when the response is a failure.
		var parser = new JsonTextParser();
		var json = (JsonObjectCollection)parser.Parse(jsonText);
		if(SubUtil.FailCheckLog(json)) return false;
		equipedMap.Clear();
		equipmentList.Clear();
		equipmentMap.Clear();
		var data = (JsonObjectCollection)json["data"];
		var equipCollection = (JsonArrayCollection)data["equips"];
		foreach(var value in equipCollection)
		{
			var e = (JsonObjectCollection)value;
			var id = e["_id"].GetValue().ToString();
			var equipCsvId = int.Parse(e["equipCsvId"].GetValue().ToString());
			var level = int.Parse(e["level"].GetValue().ToString());
			
			var own = new EquipmentOwn(EquipManager.GetInst().GetEquipInfo(equipCsvId), level);
			own.SetId(id);
			equipmentMap.Add(id, own);
			equipmentList.Add(own);
			
			// Every saved slot whose equipment _id matches gets this item. Slot keys are unique in
			// saveEquipedMap, so equipedMap.Add cannot meet a duplicate.
			foreach(var eId in saveEquipedMap) {
				if(id == eId.Value) {
					equipedMap.Add(eId.Key, own);
				}
			}
		}
		return true;
	}
	
	/// <summary>
	/// Adds with count 1; if the csv id is already owned, nothing changes.
	/// </summary>
	public void AddNewChar(int charCsvId) {
		var charOwn = new CharacterOwn(
			CharManager.GetInst().GetCharInfo(charCsvId), 1, 0);
		charOwn.count = 1;
		AddCharOwn(charOwn);
	}
	
	public bool ParseCharacterData(string jsonText) {
		
		// The character list is rebuilt from the server data. curCharacter is set only if an entry
		// matches mountCharacterCsvId from the last login, and otherwise it keeps its old
		// reference. A failure response keeps the list as it was.
		var parser = new JsonTextParser();
		var json = (JsonObjectCollection)parser.Parse(jsonText);
		if(SubUtil.FailCheckLog(json)) return false;
		characterList.Clear();
		var data = (JsonObjectCollection)json["data"];
		var charCollection = (JsonArrayCollection)data["characters"];
		foreach(var value in charCollection)
		{
			var e = (JsonObjectCollection)value;
			var charCsvId = int.Parse(e["characterCsvId"].GetValue().ToString());
			var charCount = int.Parse(e["cnt"].GetValue().ToString());
			
			var charOwn = new CharacterOwn(CharManager.GetInst().GetCharInfo(charCsvId), 1, 0);
			charOwn.count = charCount;
			
			if(charCsvId == curMountChar) {
				curCharacter = charOwn;
			}
			
			characterList.Add(charOwn);
		}
		return true;
	}
	
	/// <summary>
	/// The out value and addGold both receive rewardGold itself, not a difference; the local out
	/// parameter hides the gold field.
	/// </summary>
	public bool ParseTimeRewardData(string jsonText, out int gold) {
		
		gold = 0;
		var parser = new JsonTextParser();
		var json = (JsonObjectCollection)parser.Parse(jsonText);
		if(SubUtil.FailCheckLog(json)) return false;
		
		var data = (JsonObjectCollection)json["data"];
		gold = int.Parse(data["rewardGold"].GetValue().ToString());
		SetGoldAdder(gold);
		ParseQuestData(data);
		return true;
	}
	
	/// <summary>
	/// Checks the "fail" entry directly instead of calling FailCheckLog. The gain is measured
	/// against GetGold, so usedGold counts: gold 1000, usedGold 200 and a server userGold of 1100
	/// give addGold 300.
	/// </summary>
	public bool ParseOnceRewardData(string jsonText) {
		var parser = new JsonTextParser();
		var json = (JsonObjectCollection)parser.Parse(jsonText);
		var fail = (JsonObjectCollection)json["fail"];
		if(fail != null) return false;
		var data = (JsonObjectCollection)json["data"];
		var old = GetInst().GetGold();
		var gold = int.Parse(data["userGold"].GetValue().ToString());
		
		GetInst().SetGoldAdder(gold - old);
		ParseQuestData(data);
		return true;
	}
	
	/// <summary>
	/// The null checks skip everything when clearQuest or its characters array is null. For each
	/// granted character, the csv id is recorded, the character is added, and the character-count
	/// quest is checked with the list size after that addition.
	/// </summary>
	private void ParseQuestData(JsonObjectCollection data) {
		// クエスト達成
		if(data["clearQuest"] != null) {
			var clearQuests = (JsonObjectCollection)data["clearQuest"];
			if(clearQuests["characters"] != null) {
				var charaList = (JsonArrayCollection)clearQuests["characters"];
				foreach(JsonObjectCollection value in charaList)
				{
					var charCsvId = int.Parse(value["characterCsvId"].GetValue().ToString());
					GetInst().questCharacterList.Add(charCsvId);
					GetInst().AddNewChar(charCsvId);
					QuestTable.GetInst().QuestCheckCharCnt(GetInst().GetCharacterList().Count);
				}
			}
		}
	}
	
	/// <summary>
	/// Unlike ParseOnceRewardData, the gain is measured against the raw gold field, without
	/// usedGold.
	/// </summary>
	public bool ParseAdRewardData(string jsonText) {
		var parser = new JsonTextParser();
		var json = (JsonObjectCollection)parser.Parse(jsonText);
		if(SubUtil.FailCheckLog(json)) return false;
		var data = (JsonObjectCollection)json["data"];
		var gold = int.Parse(data["userGold"].GetValue().ToString());
		SetGoldAdder(gold - this.gold);
		ParseQuestData(data);
		return true;
	}
	
	/// <summary>
	/// errorCode is -1 until FailCheckLog fills it along with message on a failed response.
	/// </summary>
	public bool ParseLoginData(string jsonText, out int errorCode, out string message) {
		errorCode = -1;
		
		var parser = new JsonTextParser();
		var json = (JsonObjectCollection)parser.Parse(jsonText);
		if(SubUtil.FailCheckLog(json, out errorCode, out message)) return false;
		var data = (JsonObjectCollection)json["data"];
		this.ticket = data["ticket"].GetValue().ToString();
		var user = (JsonObjectCollection)data["user"];
		
		gold = int.Parse(user["gold"].GetValue().ToString());
		totalScore = int.Parse(user["rankPoint"].GetValue().ToString());
		bestScore = int.Parse(user["bestRankPoint"].GetValue().ToString());
		level = int.Parse(user["level"].GetValue().ToString());
		exp = int.Parse(user["exp"].GetValue().ToString());
		gem = int.Parse(user["gem"].GetValue().ToString());
		heart = int.Parse(user["heart"].GetValue().ToString());
		winCount = int.Parse(user["victoryCnt"].GetValue().ToString());
		loseCount = int.Parse(user["loseCnt"].GetValue().ToString());
		showId = user["name"].GetValue().ToString();
		isNamed = user["isNaming"].GetValue().ToString() == "1";
		id = user["srl"].GetValue().ToString();
		localId = user["channelRefId"].GetValue().ToString();
		repeatCount = int.Parse(user["repeatVictoryCnt"].GetValue().ToString());
		bestRepeatCount = int.Parse(user["bestRepeatVictoryCnt"].GetValue().ToString());
		lastTimeReward = int.Parse(user["timeRewardTime"].GetValue().ToString());
		timeRewardCount = int.Parse(user["timeRewardCnt"].GetValue().ToString());
		killCount = int.Parse(user["killCnt"].GetValue().ToString());
		lastAdReward = int.Parse(user["adRewardTime"].GetValue().ToString());
		gachaCount = int.Parse(user["characterGachaCnt"].GetValue().ToString());
		equipmentMaxCount = int.Parse(user["equipmentMaxCount"].GetValue().ToString());

		// Offset from seconds since app start to server time: a server time of 1,000,000 at
		// realtime 120 gives 999,880, so adding realtimeSinceStartup later estimates server time.
		SubUtil.shiftTime = int.Parse(data["time"].GetValue().ToString()) - (int)Time.realtimeSinceStartup;
		
		var channelType = int.Parse(user["channelType"].GetValue().ToString());
		if(channelType == 0) {
			PlayerPrefs.SetString("localId", localId);
		}
		
		// curMountChar, petId and saveEquipedMap are read later by ParseCharacterData,
		// ParsePetData and ParseEquipData.
		curMountChar = int.Parse(user["mountCharacterCsvId"].GetValue().ToString());
		petId = user["mountPetId"].GetValue().ToString();
		saveEquipedMap.Clear();
		// Each member name is a slot number and its value an equipment _id; a name that is not
		// numeric makes int.Parse throw.
		foreach(JsonObject slot in (JsonObjectCollection)user["mountEquips"]) {
			saveEquipedMap.Add(int.Parse(slot.Name), slot.GetValue().ToString());
		}
		
		// ユーザ情報
		var u = new User();
		u.auth = false;
		u.m_srl = id;
		u.id = showId;
		UserManager.GetInst().myUser = u;
		
		return true;
	}
	

	/// <summary>
	/// Relies on UserManager's myUser being set, as ParseLoginData does; if it is still null, the
	/// second assignment throws.
	/// </summary>
	public void SetNick(string name) {
		showId = name;
		UserManager.GetInst().myUser.id = name;
	}
	
	public int GetLastTimeRewardTime() {
		return lastTimeReward;
	}
	
	public bool IsNaming() {
		return isNamed;
	}
	
	public void SetIsNaming(bool isNamed) {
		this.isNamed = isNamed;
	}
	
	public void SetLastTimeRewardTime(int time) {
		lastTimeReward = time;
	}
	
	public int GetLastAdRewardTime() {
		return lastAdReward;
	}
	
	public void SetLastAdRewardTime(int time) {
		lastAdReward = time;
	}

	public void SetTimeRewardCnt(int cnt) {
		timeRewardCount = cnt;
	}

	public int GetTimeRewardCnt() {
		return timeRewardCount;
	}

	public int GetKillCount() {
		return killCount;
	}
	
	public bool IsExistCharacter(int charaCsvId) {
		foreach(var co in characterList) {
			if(co.GetChar().GetId() == charaCsvId ) {
				return true;
			}
		}
		return false;
	}

	public int GetEquipMaxCount() {
		return equipmentMaxCount;
	}

	/// <summary>
	/// Removes only the first slot holding this exact object. The break is required because
	/// changing a Dictionary while enumerating it makes the next MoveNext throw.
	/// </summary>
	public void RemoveEquiped(EquipmentOwn equip) {
		foreach(var pair in equipedMap) {
			if(pair.Value == equip) {
				equipedMap.Remove(pair.Key);
				break;
			}
		}
	}
	
	/// <summary>
	/// Matches the CharacterOwn string id, not the csv id. The break avoids continuing an
	/// enumeration over a list that was just changed.
	/// </summary>
	private void RemoveCharacter(string uuid) {
		foreach(var aChar in characterList) {
			if(aChar.GetId() == uuid) {
				characterList.Remove(aChar);
				break;
			}
		}
	}
	
	/// <summary>
	/// The map removal runs even when no list entry matched, and Dictionary.Remove on a missing key
	/// does not throw.
	/// </summary>
	private void RemoveEquip(string uuid) {
		foreach(var aEquip in equipmentList) {
			if(aEquip.GetId() == uuid) {
				equipmentList.Remove(aEquip);
				RemoveEquiped(aEquip);
				break;
			}
		}
		equipmentMap.Remove(uuid);
	}
	
	/// <summary>
	/// The petIdMap indexer throws when the uuid is unknown.
	/// </summary>
	private void RemovePet(string uuid) {
		if(curPet != null && curPet.GetId() == uuid) {
			curPet = null;
		}
		var own = petIdMap[uuid];
		petMap.Remove(own.GetPet().GetId());
		petIdMap.Remove(uuid);
	}

	/// <summary>
	/// An item of the same series is first taken out of whatever slot holds it, then the new item
	/// replaces the slot's content. For example, series 7 in slot 1 and a series 7 item equipped to
	/// slot 2 leaves slot 1 empty.
	/// </summary>
	public void SetupEquipment(int kindId, EquipmentOwn equipOwn) {
		foreach(var pair in equipedMap) {
			if(pair.Value.GetEquip().GetSeriesNo() == equipOwn.GetEquip().GetSeriesNo()) {
				RemoveEquiped(pair.Value);
				break;
			}
		}
		
		equipedMap[kindId] = equipOwn;
	}

	/// <summary>
	/// Scans the whole list, so the last match wins; with no match curCharacter keeps its old
	/// value.
	/// </summary>
	public void SetCurCharacter(int characterId) {
		foreach(var aChar in characterList) {
			if(aChar.GetChar().GetId() == characterId ) {
				SetCurCharacter(aChar);
			}
		}
	}

	public CharacterOwn GetCharacterOwn(int charaCsvId) {
		foreach(var aChar in characterList) {
			if(aChar.GetChar().GetId() == charaCsvId ) {
				return aChar;
			}
		}
		return null;
	}
	
	public CharacterOwn GetCurCharacter() {
		return curCharacter;
	}

	/// <summary>
	/// Returns the field itself, so changes made by callers change this state.
	/// </summary>
	public List<CharacterOwn> GetCharacterList() {
		return characterList;
	}
	
	public List<EquipmentOwn> GetEquipList() {
		return equipmentList;
	}
	
	/// <summary>
	/// Uses GetGold, so usedGold is counted and pending addGold is not.
	/// </summary>
	public bool isCheckGold(int challengeGold) {
		
		if(GetGold() < challengeGold) {
			return false;
		}
		return true;
	}
	
	public bool isCheckGem(int gem) {
		
		if(this.gem < gem) {
			return false;
		}
		return true;
	}
	
	public bool isCheckHeart(int heart) {
		
		if(this.heart < heart) {
			return false;
		}
		return true;
	}
	
	/// <summary>
	/// Replaces the previous value instead of adding to it.
	/// </summary>
	public void SetGoldReducer(int val) {
		usedGold = val;
	}

	/// <summary>
	/// Replaces the previous value, so an unapplied earlier gain is lost unless GoldAdderCalc ran
	/// first.
	/// </summary>
	public void SetGoldAdder(int val) {
		addGold = val;
	}
	
	public int GetGoldAdder() {
		return addGold;
	}
	
	/// <summary>
	/// Gold 500 with addGold 150 becomes 650, and addGold returns to 0.
	/// </summary>
	public void GoldAdderCalc() {
		gold += addGold;
		addGold = 0;
	}
	
	/// <summary>
	/// Needs a scene object named "PlayerStatus" with the named child labels, and adds
	/// lobby_playerStatus if it is missing.
	/// </summary>
	public void RefreshStatusBar() {

		var status = GameObject.Find("PlayerStatus");
		if(status.GetComponent<lobby_playerStatus>() == null) status.AddComponent<lobby_playerStatus>();

		var levelLabel = status.transform.FindChild("LevelLabel").GetComponent<UILabel>();
		levelLabel.text = string.Empty + GetLevel();
		
		var goldLabel = status.transform.FindChild("GoldLabel").GetComponent<UILabel>();
		goldLabel.text = SubUtil.GetCommaNum(GetGold());
		
		var gemLabel = status.transform.FindChild("GemLabel").GetComponent<UILabel>();
		gemLabel.text = SubUtil.GetCommaNum(GetGem());
		
		var expBarBg = status.transform.FindChild("ExpBarBg").GetComponent<UIProgressBar>();
		// Float division, so a max of 0 yields infinity or NaN rather than an exception.
		expBarBg.value = (float)GetExp() / (float)GetExpMax();
		
		// Only five heart icons exist: 7 hearts shows all five, and 2 shows the first two.
		var clampedHeart = GetHeart() > 5 ? 5 : GetHeart();
		
		for(var i=0;i<5;i++) {
			var heart = status.transform.FindChild("Hearts").FindChild("Heart" + (i+1)).gameObject;
			if(i < clampedHeart)
				heart.SetActive(true);
			else
				heart.SetActive(false);
		}
	}
}
