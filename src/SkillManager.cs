/*
 * Builds skill definitions from two tables, Csv/skill_effect and then Csv/skill, when the single
 * instance is first requested. The effect table supplies a name per effect id; each skill row
 * points at one effect through skillEffectCsvId, whose name becomes the skill's explanation and
 * whose id is cast to Skill.SkillType. Lookups are by id and throw KeyNotFoundException for
 * unknown ids.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class SkillManager
{
	static SkillManager instance = null;

	Dictionary<int, SkillData> 		dicSkillDataInfo;
	Dictionary<int, Skill> 			dicSkillInfo;
	
	public SkillManager()
	{
		dicSkillDataInfo = new Dictionary<int, SkillData>();
		dicSkillInfo = new Dictionary<int, Skill>();

		// Must run first: LoadSkillCsv reads dicSkillDataInfo for every skill row, and an effect
		// id not yet loaded would throw.
		LoadSkillDataCsv();
		LoadSkillCsv();
	}

	public static SkillManager GetInst()
	{
		if(instance == null)	
			instance = new SkillManager();

		return instance;
	}


	void LoadSkillCsv() 
	{
		TextAsset textAsset = (TextAsset)Resources.Load("Csv/skill");
		string text = textAsset.text;

		string[] lines =  text.Split('\n');
		Dictionary<string, int> columnOrder = SubUtil.SplitField(lines[0]);
		for (int i = 1; i < lines.Length; i ++){

			string[] field = lines[i].Split(';');
			if (field.Length == 0 || field[0].CompareTo(string.Empty) == 0)
				continue;

			if (field[field.Length - 1].EndsWith('\r'))
				field[field.Length - 1] = field[field.Length - 1].Substring(0,  field[field.Length - 1].Length - 1);
    

			int id 			= int.Parse(field[columnOrder["id"]]);		
			int data_id 	= int.Parse(field[columnOrder["skillEffectCsvId"]]);
			// value, addValueByLevel and showValue are each turned into arrays by SubUtil helpers.
			float[] value 	= SubUtil.GetFloatArrayStr(field[columnOrder["value"]]);		
			float[] add_value 	= SubUtil.GetFloatArrayStr(field[columnOrder["addValueByLevel"]]);		
			int[] show_value 	= SubUtil.GetIntArrayStr(field[columnOrder["showValue"]]);		

			// Throws KeyNotFoundException if the row references an effect id absent from
			// skill_effect.
			string skill_explain = dicSkillDataInfo[data_id].explain;

			// Indexer assignment lets a repeated skill id overwrite the earlier row.
			dicSkillInfo[id] = new Skill((Skill.SkillType)data_id, skill_explain, value, add_value, show_value);
		}
	}

	public Skill GetSkill(int index)
	{
		return dicSkillInfo[index];
	}

	
	void LoadSkillDataCsv() 
	{
		TextAsset textAsset = (TextAsset)Resources.Load("Csv/skill_effect");
		string text = textAsset.text;

		string[] lines =  text.Split('\n');
		Dictionary<string, int> columnOrder = SubUtil.SplitField(lines[0]);
		for (int i = 1; i < lines.Length; i ++){

			string[] field = lines[i].Split(';');
			if (field.Length == 0 || field[0].CompareTo(string.Empty) == 0)
				continue;

			if (field[field.Length - 1].EndsWith('\r'))
				field[field.Length - 1] = field[field.Length - 1].Substring(0,  field[field.Length - 1].Length - 1);


			int id 			= int.Parse(field[columnOrder["id"]]);		
			string name		= field[columnOrder["name"]];	

			dicSkillDataInfo[id] = new SkillData (id, name);
		}
	}
	
	public SkillData GetSkillData(int index)
	{
		return dicSkillDataInfo[index];
	}

	/// <summary>
	/// explain holds the skill_effect name column.
	/// </summary>
	public struct SkillData
	{
		public int id;
		public string explain;

		public SkillData(int _id, string _explain)
		{
			id = _id;
			explain = _explain;
		}
	}

}
