/*
 * Loads equipment and per-grade equipment data from semicolon-separated text assets when the
 * shared instance is first created, then serves lookups and cached prefab loads. The grade table
 * yields EquipGradeData (vp and sell gold) keyed by SubUtil.Grade2Num's number. The equipment
 * table yields Equipment objects keyed by id. Their level cap comes from ExpTable for the grade,
 * not from this class's grade table.
 */
using UnityEngine;
using System.Collections.Generic;

public class EquipManager  {
	public struct EquipGradeData
	{
		public EquipGradeData(int vp, int sellGold)
		{
			this.vp = vp;
			this.sellGold = sellGold;
		}
		public int vp;
		public int sellGold;
		
	}
	private static EquipManager inst;
	
	Dictionary<string, Object> equipDic;
	Dictionary<int, Equipment> equipMap;
	Dictionary<int, EquipGradeData> equipGradeMap;
	
	public EquipManager()
	{
		equipDic = new Dictionary<string, Object>();
		equipMap = new Dictionary<int, Equipment>();
		equipGradeMap = new Dictionary<int, EquipGradeData>();
		// LoadEquipCsv reads nothing from equipGradeMap, so it does not depend on this order. The
		// grade table only has to be loaded before GetEquipGradeData is called.
		LoadEquipGradeCsv();
		LoadEquipCsv();
	}
	
	public static EquipManager GetInst()
	{
		if( inst == null )
			inst = new EquipManager();
	
		return inst;
	}
	
	private void LoadEquipGradeCsv()
	{
		//csv load
		TextAsset textAsset = (TextAsset)Resources.Load("Csv/equip_grade");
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
			int vp = int.Parse(values[fieldDic["vp"]]);
			int sellGold = int.Parse(values[fieldDic["sellGold"]]);

			// A repeated grade row overwrites the earlier entry.
			equipGradeMap[grade] = new EquipGradeData(vp, sellGold);
		}	
		
	}
	
	private void LoadEquipCsv()
	{
		//csv load
		TextAsset textAsset = (TextAsset)Resources.Load("Csv/equip");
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
			
			
			// A malformed number in any integer column makes int.Parse throw, which stops the
			// whole load.
			int id = int.Parse(values[fieldDic["id"]]);
			int imgId = int.Parse(values[fieldDic["imgId"]]);
			string name = values[fieldDic["name"]];
			string explain = values[fieldDic["explain"]];
			string skillView = values[fieldDic["skillView"]];
			int grade =  SubUtil.Grade2Num(values[fieldDic["grade"]]);
			int[] skills = SubUtil.GetIntArrayStr(values[fieldDic["skillCsvIds"]]);
			int effectTarget =  int.Parse(values[fieldDic["effectTarget"]]);
			int seriesNo =  int.Parse(values[fieldDic["seriesNo"]]);
			
			// '@' in the table text becomes a line break, so "Fast@Light" is shown on two lines.
			// Explain and skillView are converted, but the name is not.
			explain = explain.Replace('@', '\n');
			skillView = skillView.Replace('@', '\n');
			Equipment equip = new Equipment(id, imgId, name, grade, seriesNo, ExpTable.GetInst().GetEquipMaxLevel(grade), skills, explain, skillView, effectTarget);
			
			// Keyed by equip.GetId(). A repeated id replaces the earlier item.
			equipMap[equip.GetId()] = equip;
		}
	}	
	
	public Object GetEquipObj(string name)
	{
		if( equipDic.ContainsKey(name) == false )
		{
			equipDic[name] = Resources.Load("Maps/equip/" + name + "/" + name);
		}
		
		return equipDic[name];
	}	
	
	public Equipment GetEquipInfo(int id)
	{
		// Throws KeyNotFoundException for an unknown id instead of returning null, so
		// User.SetBriefInfo fails on an equipment id missing from the table.
		return equipMap[id];
	}
	
	public EquipGradeData GetEquipGradeData(int grade)
	{
		return this.equipGradeMap[grade];
	}
	
}
