/*
 * Loads character and card-grade tables from semicolon-separated text assets when the shared
 * instance is first requested, then serves lookups and cached prefab loads. Grade rows become
 * CharGradeData and MaterialGradeData keyed by the number SubUtil.Grade2Num returns. Character
 * rows become Character objects keyed by id. A System.Random set through SetRandomSeed drives
 * PickRandomCharId.
 */
using UnityEngine;
using System.Collections.Generic;
public class CharManager
{
	public struct CharGradeData
	{
		public CharGradeData(int equipSlotCnt, int maxLevel, int exp, int sellGold, int upgradeGoldPerExp)
		{
			this.equipSlotCnt = equipSlotCnt;
			this.maxLevel = maxLevel;
			this.exp = exp;
			this.sellGold = sellGold;
			this.upgradeGoldPerExp = upgradeGoldPerExp;
		}
		
		public int equipSlotCnt;
		public int maxLevel;
		public int exp;
		public int sellGold;
		public int upgradeGoldPerExp;
	}
	
	public struct MaterialGradeData
	{
		public MaterialGradeData(int exp, int sellGold, int upgradeGold)
		{
			this.exp = exp;
			this.sellGold = sellGold;
			this.upgradeGold = upgradeGold;
		}

		public int exp;
		public int sellGold;
		public int upgradeGold;		
	}
	private static CharManager inst = null;
	
	Dictionary<string, Object> charDic;
	Dictionary<string, Object> charBaseDic;
	Dictionary<int, Character> charMap;
	private System.Random random;
	private Dictionary<int, CharGradeData> charGradeMap;
	private Dictionary<int, MaterialGradeData> materialGradeMap;
		
	public CharManager()
	{
		charDic = new Dictionary<string, Object>();
		charBaseDic = new Dictionary<string, Object>();
		charMap = new Dictionary<int, Character>();
		this.charGradeMap = new Dictionary<int, CharGradeData>();
		this.materialGradeMap = new Dictionary<int, MaterialGradeData>();
		// The character table is read last because its rows index charGradeMap by grade. Material
		// grades are not used by it.
		LoadCharacterGradeCsv();
		LoadMaterialGradeCsv();
		LoadCharacterCsv();
	}
	
	public static CharManager GetInst()
	{
		if( inst == null )
		{
			inst = new CharManager();
		}
		
		return inst;
	}
	
	
	void LoadCharacterGradeCsv()
	{
		//csv load
		TextAsset textAsset = (TextAsset)Resources.Load("Csv/character_card_grade");
		string text = textAsset.text;
		// A file ending in a newline leaves an empty last element, which the empty-first-field
		// test below skips.
		string[] lines = text.Split('\n');
		
		// The header row maps column names to indices, so columns can sit in any order in the
		// file. A missing column name throws KeyNotFoundException when a row is read.
		Dictionary<string, int> fieldDic = SubUtil.SplitField(lines[0]);
		for(int i = 1; i < lines.Length; ++i)
		{
			string[] values = lines[i].Split(';');
			if( values.Length == 0 || values[0].CompareTo(string.Empty) == 0 )
			{
				continue;
			}
			
			// A CRLF file leaves a '\r' on the last field, which is stripped.
			if( values[values.Length-1].EndsWith('\r') )
			{
				values[values.Length-1] = values[values.Length-1].Substring(0, values[values.Length-1].Length-1);
			}
			
			
			int grade = SubUtil.Grade2Num(values[fieldDic["grade"]]);
			int equipSlotCnt = int.Parse(values[fieldDic["equipSlotCnt"]]);
			int maxLevel =  int.Parse(values[fieldDic["maxLevel"]]);
			int exp =  int.Parse(values[fieldDic["exp"]]);
			int sellGold = int.Parse(values[fieldDic["sellGold"]]);
			int upgradeGoldPerExp = int.Parse(values[fieldDic["upgradeGoldPerExp"]]);
			// A later row with the same grade overwrites the earlier one.
			charGradeMap[grade] = new CharGradeData(equipSlotCnt, maxLevel, exp, sellGold, upgradeGoldPerExp);
		}	
	}
	
	void LoadMaterialGradeCsv()
	{
		//csv load
		TextAsset textAsset = (TextAsset)Resources.Load("Csv/material_card_grade");
		string text = textAsset.text;
		string[] lines = text.Split('\n');
		
		Dictionary<string, int> fieldDic = SubUtil.SplitField(lines[0]);
		for(int i = 1; i < lines.Length; ++i)
		{
			string[] values = lines[i].Split(';');
			if( values.Length == 0 || values[0].CompareTo(string.Empty) == 0 )
			{
				continue;
			}
			
			if( values[values.Length-1].EndsWith('\r') )
			{
				values[values.Length-1] = values[values.Length-1].Substring(0, values[values.Length-1].Length-1);
			}
			
			
			int grade = SubUtil.Grade2Num(values[fieldDic["grade"]]);
			
			int exp =  int.Parse(values[fieldDic["exp"]]);
			int sellGold = int.Parse(values[fieldDic["sellGold"]]);
			int upgradeGold = int.Parse(values[fieldDic["upgradeGold"]]);
			this.materialGradeMap[grade] = new MaterialGradeData(exp, sellGold, upgradeGold);
		}	
	}
	
	void LoadMaterialCsv()
	{
		//csv load
		TextAsset textAsset = (TextAsset)Resources.Load("Csv/material_card");
		string text = textAsset.text;
		string[] lines = text.Split('\n');
		
		Dictionary<string, int> fieldDic = SubUtil.SplitField(lines[0]);
		for(int i = 1; i < lines.Length; ++i)
		{
			string[] values = lines[i].Split(';');
			if( values.Length == 0 || values[0].CompareTo(string.Empty) == 0 )
			{
				continue;
			}
			
			if( values[values.Length-1].EndsWith('\r') )
			{
				values[values.Length-1] = values[values.Length-1].Substring(0, values[values.Length-1].Length-1);
			}
			
			
			int id = int.Parse(values[fieldDic["id"]]);
			string resName = values[fieldDic["resName"]];
			string name = values[fieldDic["name"]];
			int grade = SubUtil.Grade2Num(values[fieldDic["grade"]]);

		}	
	}
	
	/// <summary>
	/// The grade gives the class, equipment slot count and level cap from the grade table, which
	/// must be loaded first.
	/// </summary>
	void LoadCharacterCsv()
	{
		//csv load
		TextAsset textAsset = (TextAsset)Resources.Load("Csv/character");
		string text = textAsset.text;
		string[] lines = text.Split('\n');
		
		Dictionary<string, int> fieldDic = SubUtil.SplitField(lines[0]);
		for(int i = 1; i < lines.Length; ++i)
		{
			string[] values = lines[i].Split(';');
			if( values.Length == 0 || values[0].CompareTo(string.Empty) == 0 )
			{
				continue;
			}
			
			if( values[values.Length-1].EndsWith('\r') )
			{
				values[values.Length-1] = values[values.Length-1].Substring(0, values[values.Length-1].Length-1);
			}
			
			
			int id = int.Parse(values[fieldDic["id"]]);
			string resName = values[fieldDic["resName"]];
			int grade = SubUtil.Grade2Num(values[fieldDic["grade"]]);
			int[] skills = SubUtil.GetIntArrayStr(values[fieldDic["skillCsvIds"]]);
			int rate = int.Parse(values[fieldDic["rate"]]);
			// InvariantCulture makes '.' the decimal separator on every device locale, so "0.99"
			// parses the same everywhere.
			float buyCashGoogle = float.Parse(values[fieldDic["buyCashGoogle"]], System.Globalization.CultureInfo.InvariantCulture);
			float buyCashApple = float.Parse(values[fieldDic["buyCashApple"]], System.Globalization.CultureInfo.InvariantCulture);

			// A grade missing from the grade table throws KeyNotFoundException here and stops the
			// load. A repeated id replaces the earlier character.
			Character c = new Character(id, 1, resName, string.Empty, string.Empty, grade, charGradeMap[grade].equipSlotCnt, charGradeMap[grade].maxLevel, skills, buyCashGoogle, buyCashApple);
			charMap[id] = c;
		}		
	}
	
	public void SetRandomSeed(int seed)
	{	
		// Must run before PickRandomCharId, which reads this.random. The same seed yields the same
		// sequence of picks.
		this.random = new System.Random(seed);
	}
	
	
	public int PickRandomCharId()
	{		
		while(true)
		{
			// Draws a position from 0 to Count-1 and walks the dictionary's enumeration order to
			// it; with 3 characters, randVal 2 selects the third pair. If that character is not
			// priced above zero on both Apple and Google, the loop breaks out and the outer loop
			// draws again, so only characters priced on both are returned.
			int randVal = this.random.Next(0, this.charMap.Count);
		
			int ackVal = 0;
	
			foreach (KeyValuePair<int, Character> pair in this.charMap)
			{
				if( ackVal == randVal )
				{
					if( pair.Value.GetPriceByApple() > 0 && pair.Value.GetPriceByGoogle() > 0 )
						return pair.Key;
					else
						break;
				}
				ackVal++;
			}
		}
	}	
	
	public Dictionary<int, Character> GetCharMap()
	{
		return charMap;
	}
	
	public Object GetCharObj(string name)
	{
		// The Resources.Load result is cached under the name, a null one included, so each path is
		// loaded at most once.
		if( charDic.ContainsKey(name) == false )
		{
			charDic[name] = Resources.Load("Maps/char/" + name + "/" + name);
		}
		
		return charDic[name];
	}
	
	public Object GetCharBaseObj(string name)
	{
		if( charBaseDic.ContainsKey(name) == false )
		{
			charBaseDic[name] = Resources.Load("Maps/char/" + name + "/ch_" + name + "_base");
		}
		
		return charBaseDic[name];
	}
	
	/// <summary>
	/// Returns null for an unknown id. The grade getters below return structs, which cannot be
	/// null, so they throw KeyNotFoundException instead.
	/// </summary>
	public Character GetCharInfo(int id)
	{
		if( charMap.ContainsKey(id) == true )
			return charMap[id];
		
		return null;
	}
	
	public MaterialGradeData GetMaterialGradeData(int grade)
	{
		return this.materialGradeMap[grade];
	}
	
	public CharGradeData GetCharGradeData(int grade)
	{
		return charGradeMap[grade];
	}
}
