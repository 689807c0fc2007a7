/*
 * Reads Csv/item once, when the lazily created single instance is first requested, into a
 * dictionary of ReadyItem objects keyed by the id column, and serves them by id. Rows go through
 * the same header-index, blank-skip and '\r'-strip steps as the other CSV loaders.
 */
using UnityEngine;
using System.Collections.Generic;

public class ReadyItemManager
{
	static ReadyItemManager instance = null;

	Dictionary<int,ReadyItem> dicItemInfo;

	public ReadyItemManager()
	{
		dicItemInfo = new Dictionary<int,ReadyItem>();
		
		LoadItemCsv();
	}

	public static ReadyItemManager GetInst()
	{
		if(instance == null)	
			instance = new ReadyItemManager();

		return instance;
	}

	void LoadItemCsv() 
	{
		TextAsset textAsset = (TextAsset)Resources.Load("Csv/item");
		string text = textAsset.text;

		string[] lines =  text.Split('\n');
		Dictionary<string, int> columnOrder = SubUtil.SplitField(lines[0]);
		for (int i = 1; i < lines.Length; i++)
		{
			string[] field = lines[i].Split(';');
			if (field.Length == 0 || field[0].CompareTo(string.Empty) == 0)
				continue; 

			// A trailing '\r' from CRLF files is stripped from the last field.
			if (field[field.Length - 1].EndsWith('\r'))
				field[field.Length - 1] = field[field.Length - 1].Substring(0,  field[field.Length - 1].Length - 1);
{
				int id = int.Parse(field[columnOrder["id"]]);	
				int rid = int.Parse(field[columnOrder["imgId"]]);	//image
				string name = field[columnOrder["name"]];	
				string explain = field[columnOrder["explain"]];	
				int gold = int.Parse(field[columnOrder["gold"]]);	
				bool is_sell = int.Parse(field[columnOrder["isSell"]])!=0 ? true : false;	

				// The numeric id doubles as the ReadyItem.ItemType value, and imgId supplies the
				// image id.
				ReadyItem readyitem = new ReadyItem((ReadyItem.ItemType)id, rid, name,  explain,  gold);

				// Indexer assignment, unlike Add, lets a later row with the same id replace the
				// earlier one instead of throwing.
				dicItemInfo[id] = readyitem;
			}
		}
	}

	public ReadyItem GetReadyItem(int index)
	{
		// Index 0 yields null; any other id absent from the file throws KeyNotFoundException.
		if(index == 0)
			return null;

		return dicItemInfo[index];
	}
}
