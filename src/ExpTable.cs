/*
 * Loads seven semicolon-separated tables from Resources/Csv once, when GetInst first builds the
 * single instance, and answers lookups for player, character, equipment and pet levels, rank
 * points, win-streak bonuses and timed-reward intervals. Every loader follows the same path: split
 * the text on '\n', map header names to column indexes with SubUtil.SplitField, skip rows whose
 * first field is empty, strip a trailing '\r', then parse the named columns into its own
 * dictionary. The getters only read these dictionaries, so a missing key throws
 * KeyNotFoundException, except in GetTimeRewardTime, which falls back to 0.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Singleton of lookup tables, all filled by the constructor.
/// </summary>
class ExpTable {

	/// <summary>
	/// Set only by GetInst; calling the public constructor directly builds a separate object that
	/// reads every file again.
	/// </summary>
	static ExpTable instance = null;

	/// <summary>
	/// One player_level row: maxExp from the maxExp column and bonusRPPer from the
	/// bonusRankPointPer column.
	/// </summary>
	public struct PlayerTable
	{
		public int maxExp;
		public float bonusRPPer;

	}

	/// <summary>
	/// Keyed by player level; its Count is what GetPlayerMaxLevel reports.
	/// </summary>
	Dictionary <int, PlayerTable> dicPlayerLevelTable;
	// (grade,level)  max exp
	Dictionary<KeyValuePair<int, int>, int> dicCharLevelTable;
	/// <summary>
	/// Keyed by (grade, level) pairs with upgradeGold as the value; KeyValuePair compares by value,
	/// so a freshly built pair with the same two numbers finds the entry.
	/// </summary>
	Dictionary<KeyValuePair<int, int>, int> dicEquipLevelTable;
	Dictionary <KeyValuePair<int, int>, int>  dicPetLevelTable;
	/// <summary>
	/// Number of equip_level rows seen per grade, counted during loading rather than taken from the
	/// largest level value.
	/// </summary>
	Dictionary <int, int>  dicEquipMaxLevelTable;
	/// <summary>
	/// Number of pet_level rows seen per petId, counted the same way as the equipment counts.
	/// </summary>
	Dictionary <int, int>  dicPetMaxLevelTable;
	/// <summary>
	/// Rank to rankPoint.
	/// </summary>
	Dictionary <int, int>  dicRankingTable;
	/// <summary>
	/// Win count to bonusRankPointRate.
	/// </summary>
	Dictionary <int, int>  dicWinCountTable;
	/// <summary>
	/// Reward count to refreshMinute, read in minutes and returned in seconds by GetTimeRewardTime.
	/// </summary>
	Dictionary <int, int>  dicTimeRewardTable;

	/// <summary>
	/// Every dictionary must exist before the loaders run, since each loader adds straight into its
	/// table; the loaders read separate files and none reads another's table, so their order does
	/// not matter.
	/// </summary>
	public ExpTable()
	{
		dicPlayerLevelTable = new Dictionary <int, PlayerTable>();
		dicCharLevelTable = new Dictionary<KeyValuePair<int, int>, int>();
		dicEquipLevelTable = new Dictionary <KeyValuePair<int, int>, int>();
		dicPetLevelTable = new Dictionary <KeyValuePair<int, int>, int>();
		dicEquipMaxLevelTable = new Dictionary <int, int>();
		dicPetMaxLevelTable = new Dictionary <int, int>();
		dicRankingTable 	= new Dictionary <int, int>();
		dicWinCountTable 	= new Dictionary <int, int>();
		dicTimeRewardTable 	= new Dictionary <int, int>();

		// 테이블 로드
		LoadRankExp();
		LoadTimeRewardTime();
		LoadWinCntRp();
		LoadPlayerExp();
		LoadCharacterExp();
		LoadEquipUpGold();
		LoadPetUpGold();
	}

    public static ExpTable GetInst()
    {
        if (instance == null)
        {
            instance = new ExpTable();
        }
        
        return instance;
    }


	// 시간 - 회수 csv파일
	void LoadTimeRewardTime()
	{
		// Resources.Load returns null for a missing asset, the cast keeps it null, and reading
		// .text then throws, so each file must exist under a Resources folder.
		TextAsset textAsset = (TextAsset)Resources.Load("Csv/time_reward_cnt");
		string text = textAsset.text;
		
		string[] lines =  text.Split('\n');
		// Columns are looked up by header name, so they may appear in any order as long as the
		// names match.
		Dictionary<string, int> columnOrder = SubUtil.SplitField(lines[0]);
		for (int i = 1; i < lines.Length; i ++){
			
			string[] field = lines[i].Split(';');
			// Blank lines, including the empty piece after a final '\n', are skipped because their
			// first field is empty.
			if (field.Length == 0 || field[0].CompareTo(string.Empty) == 0)
				continue; 
			
			// Files saved with CRLF endings leave '\r' on the last field; removing it keeps that
			// column's text exact, e.g. "30\r" becomes "30".
			if (field[field.Length - 1].EndsWith('\r'))
				field[field.Length - 1] = field[field.Length - 1].Substring(0,  field[field.Length - 1].Length - 1);
			
			int cnt 			= int.Parse(field[columnOrder["cnt"]]);		
			int refreshMinute 	= int.Parse(field[columnOrder["refreshMinute"]]);
			
			// Add throws ArgumentException on a repeated cnt, so each cnt may appear only once in
			// the file.
			dicTimeRewardTable.Add(cnt, refreshMinute);
		}	
	}

	void LoadRankExp() 
	{
		TextAsset textAsset = (TextAsset)Resources.Load("Csv/rank");
		string text = textAsset.text;
		
		string[] lines =  text.Split('\n');
		Dictionary<string, int> columnOrder = SubUtil.SplitField(lines[0]);
		for (int i = 1; i < lines.Length; i ++){

			string[] field = lines[i].Split(';');
			if (field.Length == 0 || field[0].CompareTo(string.Empty) == 0)
				continue; 

			if (field[field.Length - 1].EndsWith('\r'))
				field[field.Length - 1] = field[field.Length - 1].Substring(0,  field[field.Length - 1].Length - 1);

			int rank 	= int.Parse(field[columnOrder["rank"]]);		
			int rankPoint 	= int.Parse(field[columnOrder["rankPoint"]]);

			dicRankingTable.Add(rank, rankPoint);
		}	
	}


	void LoadWinCntRp() 
	{
		TextAsset textAsset = (TextAsset)Resources.Load("Csv/repeat_victory_cnt");
		string text = textAsset.text;
		
		string[] lines =  text.Split('\n');
		Dictionary<string, int> columnOrder = SubUtil.SplitField(lines[0]);
		for (int i = 1; i < lines.Length; i ++){
			
			string[] field = lines[i].Split(';');
			if (field.Length == 0 || field[0].CompareTo(string.Empty) == 0)
				continue; 
			
			if (field[field.Length - 1].EndsWith('\r'))
				field[field.Length - 1] = field[field.Length - 1].Substring(0,  field[field.Length - 1].Length - 1);
			
			int cnt 	= int.Parse(field[columnOrder["cnt"]]);		
			int bonusRankPointRate 	= int.Parse(field[columnOrder["bonusRankPointRate"]]);
			
			dicWinCountTable.Add(cnt, bonusRankPointRate);
		}	
	}

	void LoadPlayerExp() 
	{
		TextAsset textAsset = (TextAsset)Resources.Load("Csv/player_level");
		string text = textAsset.text;

		string[] lines =  text.Split('\n');
		Dictionary<string, int> columnOrder = SubUtil.SplitField(lines[0]);
		for (int i = 1; i < lines.Length; i ++){
			
			string[] field = lines[i].Split(';');
			if (field.Length == 0 || field[0].CompareTo(string.Empty) == 0)
				continue; 
			
			if (field[field.Length - 1].EndsWith('\r'))
				field[field.Length - 1] = field[field.Length - 1].Substring(0,  field[field.Length - 1].Length - 1);
			
			int level 	= int.Parse(field[columnOrder["level"]]);		
			int max_xp = int.Parse(field[columnOrder["maxExp"]]);		
			// Invariant culture makes "1.5" parse as 1.5 even on devices whose culture uses a
			// comma as the decimal separator.
			float bonus_rp_per = float.Parse(field[columnOrder["bonusRankPointPer"]], System.Globalization.CultureInfo.InvariantCulture);


			 PlayerTable row  = new PlayerTable();
			row.maxExp = max_xp;
			row.bonusRPPer = bonus_rp_per;

			// A repeated level throws here, so each level must appear once.
			dicPlayerLevelTable.Add(level, row);

		}	
	}

	void LoadCharacterExp() 
	{
		TextAsset textAsset = (TextAsset)Resources.Load("Csv/character_card_level");
		string text = textAsset.text;

		string[] lines =  text.Split('\n');
		Dictionary<string, int> columnOrder = SubUtil.SplitField(lines[0]);
		for (int i = 1; i < lines.Length; i ++){

			string[] field = lines[i].Split(';');
			if (field.Length == 0 || field[0].CompareTo(string.Empty) == 0)
				continue; 

			if (field[field.Length - 1].EndsWith('\r'))
				field[field.Length - 1] = field[field.Length - 1].Substring(0,  field[field.Length - 1].Length - 1);

			// The grade text is converted by SubUtil.Grade2Num before it becomes part of the key.
			int grade 	= SubUtil.Grade2Num(field[columnOrder["grade"]]);		
			int level 	= int.Parse(field[columnOrder["level"]]);		
			int max_xp = int.Parse(field[columnOrder["maxExp"]]);		


			KeyValuePair<int,int> key = new KeyValuePair<int, int>(grade, level);
			dicCharLevelTable.Add(key, max_xp);
			
		}	
	}

	void LoadEquipUpGold() 
	{
		TextAsset textAsset = (TextAsset)Resources.Load("Csv/equip_level");
		string text = textAsset.text;
		
		string[] lines =  text.Split('\n');
		Dictionary<string, int> columnOrder = SubUtil.SplitField(lines[0]);
		for (int i = 1; i < lines.Length; i ++){
			
			string[] field = lines[i].Split(';');
			if (field.Length == 0 || field[0].CompareTo(string.Empty) == 0)
				continue; 
			
			if (field[field.Length - 1].EndsWith('\r'))
				field[field.Length - 1] = field[field.Length - 1].Substring(0,  field[field.Length - 1].Length - 1);
			
			int grade 	= SubUtil.Grade2Num(field[columnOrder["grade"]]);		
			int level 	= int.Parse(field[columnOrder["level"]]);		
			int upgrade_gold = int.Parse(field[columnOrder["upgradeGold"]]);		
			
			
			// Counts rows per grade: three rows of grade 2 leave a count of 3, whatever their
			// level numbers. The count is raised before Add, so a duplicate (grade, level) row
			// still increments it before Add throws.
			if(dicEquipMaxLevelTable.ContainsKey(grade))
				dicEquipMaxLevelTable[grade] ++;			
			else
				dicEquipMaxLevelTable[grade] = 1;


			KeyValuePair<int,int> key = new KeyValuePair<int, int>(grade, level);
			dicEquipLevelTable.Add(key, upgrade_gold);
			
		}	
	}

	void LoadPetUpGold() 
	{
		TextAsset textAsset = (TextAsset)Resources.Load("Csv/pet_level");
		string text = textAsset.text;
		
		string[] lines =  text.Split('\n');
		Dictionary<string, int> columnOrder = SubUtil.SplitField(lines[0]);
		for (int i = 1; i < lines.Length; i ++){
			
			string[] field = lines[i].Split(';');
			if (field.Length == 0 || field[0].CompareTo(string.Empty) == 0)
				continue; 
			
			if (field[field.Length - 1].EndsWith('\r'))
				field[field.Length - 1] = field[field.Length - 1].Substring(0,  field[field.Length - 1].Length - 1);
			
			int id 	= int.Parse(field[columnOrder["petId"]]);		
			int level 	= int.Parse(field[columnOrder["level"]]);		
			int upgrade_gold = int.Parse(field[columnOrder["upgradeGold"]]);		

			// Same per-id row count as for equipment, keyed by petId.
			if(dicPetMaxLevelTable.ContainsKey(id))
				dicPetMaxLevelTable[id] ++;			
			else
				dicPetMaxLevelTable[id] = 1;


			KeyValuePair<int,int> key = new KeyValuePair<int, int>(id, level);
			dicPetLevelTable.Add(key, upgrade_gold);
			
		}	
	}

	public int GetPetMaxLevel(int id)
	{
		// Throws KeyNotFoundException for a petId with no rows.
		return dicPetMaxLevelTable[id];
	}

	public int GetEquipMaxLevel(int grade)
	{
		return dicEquipMaxLevelTable[grade];
	}

	/// <summary>
	/// Both grade and level must match a character_card_level row, otherwise the lookup throws.
	/// </summary>
	public int GetCharLevelMaxExp(int grade, int level)
	{
		return dicCharLevelTable[new KeyValuePair<int,int>(grade,level)];
	}
	
	public int GetEquipUpgradeGold(int grade, int level)
	{
		return dicEquipLevelTable[new KeyValuePair<int,int>(grade,level)];
	}

	public int GetPetUpgradeGold(int id, int level)
	{
		return dicPetLevelTable[new KeyValuePair<int,int>(id, level)];
	}


	public int GetPlayerExp(int playerLevel)
	{
		 return dicPlayerLevelTable[playerLevel].maxExp;
	}
	
	public float GetPlayerBonusRPPer(int level)
	{
		return dicPlayerLevelTable[level].bonusRPPer;
	}
	
	public int GetPlayerMaxLevel()
	{
		// Returns the number of player_level rows, which equals the top level only when levels run
		// 1, 2, 3 and so on without gaps.
		return dicPlayerLevelTable.Count;
	}

	public int GetRankRankPoint(int rank)
	{
		return dicRankingTable[rank];
	}

	public int GetWinCntBonus(int cnt)
	{
		return dicWinCountTable[cnt];
	}

	/// <summary>
	/// Returns, in seconds, the refreshMinute of the first enumerated entry whose cnt is at least
	/// the argument.
	/// </summary>
	public int GetTimeRewardTime(int cnt)
	{
		foreach(KeyValuePair<int, int> data in dicTimeRewardTable)
		{
			// With entries (1, 10) then (3, 30) enumerated in that order, cnt 2 skips the first
			// and returns 30 * 60 = 1800.
			if(cnt <= data.Key)
				return data.Value * 60;
		}

		// Reached when cnt is above every key or the table is empty.
		return 0;
	}
}
