/*
 * Checks the game's data layer against its shipped tables and JSON answers: the static managers
 * read CSV tables from under Resources.Root, and PlayerManager fills the player, characters,
 * equips and pets from web answers. xUnit builds a new instance for every test, so the constructor
 * runs GameState.Reset before each one. Most player tests reuse the Login answer, and some parsers
 * need an earlier one to have run: an upgrade answer can only update a character card that
 * ParseCharacterData has already loaded.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using Xunit;

public class PlayerDataTests
{
	// Shaped as the web API's login answer: the user, the ticket and the owned things at once.
	const string Login = @"{""data"":{""ticket"":""t1"",""time"":1000,""user"":{""srl"":""t1"",""channelType"":0,""channelRefId"":""local1"",
		""name"":""Hana"",""isNaming"":1,""level"":2,""exp"":30,""gold"":3000,""gem"":50,""heart"":5,""rankPoint"":120,""bestRankPoint"":90,
		""victoryCnt"":3,""loseCnt"":1,""repeatVictoryCnt"":2,""bestRepeatVictoryCnt"":4,""timeRewardTime"":0,""timeRewardCnt"":0,
		""adRewardTime"":0,""killCnt"":7,""characterGachaCnt"":0,""equipmentMaxCount"":30,""mountCharacterCsvId"":101,""mountPetId"":""p1"",""mountEquips"":{""0"":""e2""}},
		""characters"":[{""characterCsvId"":100,""cnt"":1},{""characterCsvId"":101,""cnt"":2}],
		""equips"":[{""_id"":""e1"",""equipCsvId"":1,""level"":1},{""_id"":""e2"",""equipCsvId"":2,""level"":3}],
		""pets"":[{""_id"":""p1"",""petCsvId"":1,""level"":2}]}}";

	public PlayerDataTests()
	{
		GameState.Reset();
	}

	[Fact]
	public void LoadersReadTheShippedTables()
	{
		Character rabbit = CharManager.GetInst().GetCharInfo(100);
		Assert.Equal("rabbit", rabbit.GetName());
		Assert.Equal(SubUtil.Grade2Num("C"), rabbit.GetClass());
		Assert.Equal(4, CharManager.GetInst().GetCharInfo(103).GetMaxSlot());
		Assert.Equal(SubUtil.Grade2Num("B"), EquipManager.GetInst().GetEquipInfo(2).GetClass());
		Assert.Equal(3000, PetManager.GetInst().GetPetInfo(2).GetGoldPrice());
		Assert.Equal(ReadyItem.ItemType.HPMaxPlus10, ReadyItemManager.GetInst().GetReadyItem(200).GetItemType());
		Assert.Equal("That nickname is already taken.", LanguageManager.GetInst().GetText("NICK_OVERLAP"));
	}

	// Tables saved with Windows line endings, a last row ending in an empty field and no line end,
	// read on a device whose culture writes decimals with a comma.
	[Fact]
	public void LoadersReadCrlfTablesAndDotDecimalsInAnyCulture()
	{
		// The shipped tables are copied to a temporary folder so their line endings can be changed
		// without touching the real files; Resources.Root is saved first so it can be put back.
		string root = Directory.CreateTempSubdirectory().FullName, was = Resources.Root;
		CultureInfo culture = CultureInfo.CurrentCulture;
		Directory.CreateDirectory(Path.Combine(root, "Csv"));
		foreach (string file in Directory.GetFiles(Path.Combine(was, "Csv")))
			File.WriteAllText(Path.Combine(root, "Csv", Path.GetFileName(file)), File.ReadAllText(file).Replace("\n", "\r\n"));
		// Adds a row with no line end whose last field is empty, so the loader must still keep the
		// final row and its trailing empty field.
		File.AppendAllText(Path.Combine(root, "Csv", "language.csv"), "NO_JAPANESE;없음;None;");
		Resources.Root = root;
		// The de-DE culture writes decimals with a comma, so the 0.99 checks below pass only if
		// prices are parsed without the current culture.
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		try
		{
			// Switches text lookup to the Japanese column; the appended row leaves that column
			// empty, which the next assertions expect as an empty string.
			LanguageManager.GetInst().SetBaseLanguage("Japanese");
			Assert.Equal("購入", LanguageManager.GetInst().GetText("CHARACTER_PRICE"));
			Assert.Equal(string.Empty, LanguageManager.GetInst().GetText("NO_JAPANESE"));
			Assert.Equal(0.99f, ShopManager.GetInst().GetShopItemData()[1].BuyResourceCnt);
			Assert.Equal(0.99f, CharManager.GetInst().GetCharInfo(101).GetPriceByGoogle());
		}
		finally
		{
			// Restored in finally so later tests read the shipped tables in the original culture
			// even when an assertion fails.
			Resources.Root = was;
			CultureInfo.CurrentCulture = culture;
			Directory.Delete(root, true);
		}
	}

	[Fact]
	public void MapChoiceTakesAMapForTheUserCountElseTheDebugMap()
	{
		// Per the test name, a count of 4 gets a real map while 9 gets the debug map.
		Assert.Equal("map_01", MapManager.GetInst().ChoiceMap(4));
		Assert.Equal("debug_map", MapManager.GetInst().ChoiceMap(9));
	}

	[Fact]
	public void LoginAnswerFillsThePlayerAndItsThings()
	{
		PlayerManager player = PlayerManager.GetInst();
		int errorCode;
		string message;
		// All four parsers read the same answer text, and each one takes only its own part of
		// data.
		Assert.True(player.ParseLoginData(Login, out errorCode, out message));
		Assert.True(player.ParseCharacterData(Login));
		Assert.True(player.ParseEquipData(Login));
		Assert.True(player.ParsePetData(Login));

		Assert.Equal("Hana", player.GetShowName());
		Assert.Equal(3000, player.GetGold());
		Assert.Equal(2, player.GetLevel());
		Assert.Equal("t1", player.GetTicket());
		// The current character is the one named by mountCharacterCsvId, 101, not the first one in
		// the characters list.
		Assert.Equal(101, player.GetCurCharacter().GetChar().GetId());
		Assert.Equal(2, player.GetCharacterList().Count);
		// mountEquips maps slot "0" to "e2", so slot 0 resolves to the owned equip with that _id.
		Assert.Equal("e2", player.GetEquiped(0).GetId());
		Assert.Equal(2, player.GetCurPet().GetLevel());
		Assert.Equal("Hana", UserManager.GetInst().myUser.id);
	}

	[Fact]
	public void FailAnswerIsRefusedWithItsCodeAndMessage()
	{
		int errorCode;
		string message;
		// An answer with a fail object returns false and gives back its code and message through
		// the out parameters.
		Assert.False(PlayerManager.GetInst().ParseLoginData(@"{""fail"":{""code"":1,""message"":""unknown ticket""}}", out errorCode, out message));
		Assert.Equal(1, errorCode);
		Assert.Equal("unknown ticket", message);
		Assert.False(PlayerManager.GetInst().ParseCharMountData(@"{""fail"":{""code"":9,""message"":""not owned""}}"));
	}

	[Fact]
	public void CharacterUpgradeAnswerSetsTheCharactersLevelAndExp()
	{
		PlayerManager player = PlayerManager.GetInst();
		player.ParseCharacterData(Login);
		Assert.True(player.ParseCharUpData(@"{""data"":{""userGold"":2500,""characterCard"":{""characterCsvId"":101,""level"":3,""exp"":40},
			""removeCharacterCardIds"":[],""removeMaterialCardIds"":[]}}"));
		Assert.Equal(3, player.GetCharacterOwn(101).GetLevel());
		Assert.Equal(40, player.GetCharacterOwn(101).GetExp());
	}

	[Fact]
	public void RewardGoldWaitsUntilItIsAdded()
	{
		PlayerManager player = PlayerManager.GetInst();
		int errorCode;
		string message;
		player.ParseLoginData(Login, out errorCode, out message);
		// The answer's gold of 3300 minus the current 3000 goes into the pending adder, 300, and
		// the gold itself stays the same until GoldAdderCalc applies it.
		Assert.True(player.ParseRewardData(@"{""data"":{""user"":{""gold"":3300,""rankPoint"":500,""loseCnt"":1,""victoryCnt"":4}}}"));
		Assert.Equal(3000, player.GetGold());
		Assert.Equal(300, player.GetGoldAdder());
		Assert.Equal(500, player.GetTotalScore());
		player.GoldAdderCalc();
		// A second call leaves the gold at 3300, so the adder is added only once.
		player.GoldAdderCalc();
		Assert.Equal(3300, player.GetGold());
	}

	[Fact]
	public void SceneStepsGoBackToTheSceneBefore()
	{
		PlayerManager player = PlayerManager.GetInst();
		player.PushSceneStep("SLobby");
		player.PushSceneStep("Char");
		// Pushing the same step twice in a row is expected to leave a single entry, so the first
		// pop goes back to SLobby.
		player.PushSceneStep("Char");
		Assert.Equal("SLobby", player.PopSceneStep());
		// Popping with no earlier step returns an empty string.
		Assert.Equal(string.Empty, player.PopSceneStep());
	}

	[Fact]
	public void LevelsFollowTheGradeAndLevelTables()
	{
		CharacterOwn lion = new CharacterOwn(CharManager.GetInst().GetCharInfo(101), 2, 150);
		Assert.Equal(6, lion.GetMaxLevel());
		Assert.Equal(lion.GetMaxExp(), ExpTable.GetInst().GetCharLevelMaxExp(SubUtil.Grade2Num("B"), 2));
		// An experience value far beyond the level's maximum gives a rate of exactly 1.
		Assert.Equal(1f, lion.GetExpRate(100000, 2));

		EquipmentOwn boots = new EquipmentOwn(EquipManager.GetInst().GetEquipInfo(2), 3);
		Assert.Equal(5, boots.GetMaxLevel());
		Assert.Equal(ExpTable.GetInst().GetEquipUpgradeGold(SubUtil.Grade2Num("B"), 3), boots.GetUpgradePrice());

		// A pet sells for its price and every upgrade paid below its level.
		PetOwn chick = new PetOwn(PetManager.GetInst().GetPetInfo(1), 3);
		// A pet at level 3 has had two upgrades paid, 500 and 1000, which are added to its 1000
		// price.
		Assert.Equal(1000 + 500 + 1000, chick.GetSellPrice());
	}
}
