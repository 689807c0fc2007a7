/*
 * A lazily created singleton that reads the semicolon-separated league table once into a
 * dictionary keyed by league id. GetLeagueData returns the row stored under an id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class LeagueManager
{
	/// <summary>
	/// One league row. MINLEVEL comes from the "needLevel" column, and REWARD_PERSONALPOINT comes
	/// from "rewardRankPoint".
	/// </summary>
	public struct LeagueData
	{
		public int ID;

		public string NAME;

		public int MINLEVEL;

		public int NEEDHEART;

		public bool ISNEEDTICKET;

		public int REWARD_PERSONALPOINT;

		public LeagueData(int id, string name, int minLevel, int needHeart, bool isNeedTicket, int rewardPersonalPoint)
		{
			ID = id;
			NAME = name;
			MINLEVEL = minLevel;
			NEEDHEART = needHeart;
			ISNEEDTICKET = isNeedTicket;
			REWARD_PERSONALPOINT = rewardPersonalPoint;
		}
	}

	private static LeagueManager inst;

	private Dictionary<int, LeagueData> leagueDic;

	public LeagueManager()
	{
		leagueDic = new Dictionary<int, LeagueData>();
		LoadLeagueCsv();
	}

	public static LeagueManager GetInst()
	{
		if (inst == null)
		{
			inst = new LeagueManager();
		}
		return inst;
	}

	private void LoadLeagueCsv()
	{
		TextAsset textAsset = (TextAsset)Resources.Load("Csv/league");
		string text = textAsset.text;
		string[] lines = text.Split('\n');
		Dictionary<string, int> fieldDic = SubUtil.SplitField(lines[0]);
		for (int i = 1; i < lines.Length; i++)
		{
			string[] values = lines[i].Split(';');
			// Rows whose first field is empty, including a trailing blank line, are skipped.
			if (values.Length != 0 && !(values[0].CompareTo(string.Empty) == 0))
			{
				if (values[values.Length - 1].EndsWith('\r'))
				{
					values[values.Length - 1] = values[values.Length - 1].Substring(0, values[values.Length - 1].Length - 1);
				}
				// int.Parse throws on a non-numeric field.
				int id = int.Parse(values[fieldDic["id"]]);
				string name = values[fieldDic["name"]];
				int minLevel = int.Parse(values[fieldDic["needLevel"]]);
				int needHeart = int.Parse(values[fieldDic["needHeart"]]);
				// Only the exact value 1 means a ticket is needed; 0, 2 or any other number means
				// not.
				bool isNeedTicket = int.Parse(values[fieldDic["isNeedTicket"]]) == 1;
				int rewardPersonalPoint = int.Parse(values[fieldDic["rewardRankPoint"]]);
				// The indexer is used, so a later row with the same id replaces an earlier one
				// instead of throwing.
				leagueDic[id] = new LeagueData(id, name, minLevel, needHeart, isNeedTicket, rewardPersonalPoint);
			}
		}
	}

	/// <summary>
	/// An id with no row throws KeyNotFoundException.
	/// </summary>
	public LeagueData GetLeagueData(int id)
	{
		return leagueDic[id];
	}
}
