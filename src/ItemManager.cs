/*
 * Supplies item prefabs and weighted random buff picks through one shared instance. The
 * constructor loads the buff UI prefab and fills fixed weight tables for buff, curse and active
 * item boxes. RandomGetItem picks a table by box type, then draws one buff type with probability
 * proportional to its weight.
 */
using UnityEngine;
using System.Collections.Generic;

public class ItemManager  
{
	struct StoreItem
	{
		public StoreItem(int id, string name, int storeGold, bool isSell)
		{
			this.id = id;
			this.name = name;
			this.storeGold = storeGold;
			this.isSell = isSell;
		}
		public int id;
		public string name;
		public int storeGold;
		public bool isSell;
	}
	
	/// <summary>
	/// Pairs a buff type with an integer weight. Weights are relative within one table, not
	/// percentages.
	/// </summary>
	struct BuffItem
	{
	    public BuffItem(Buff.BuffType type, int rate)
		{
			this.type = type;
			this.rate = rate;
		}
		
		public Buff.BuffType type;
		public int rate;
	}
	
	private static ItemManager inst;
	
	Dictionary<string, Object> itemDic;
	Object buffUIObj;
	Dictionary<int, StoreItem> storeItemMap;
	
	List<BuffItem> randomItemRateList = new List<BuffItem>();
	List<BuffItem> cursedItemRateList = new List<BuffItem>();
	List<BuffItem> activeItemRateList = new List<BuffItem>();
	List<BuffItem> ignoreItemRateList = new List<BuffItem>();
		
	public ItemManager()
	{
		itemDic = new Dictionary<string, Object>();
		storeItemMap = new Dictionary<int, StoreItem>();
		buffUIObj = Resources.Load("Maps/item/buff_ui");
		InitRandomItem();
	}
	
	public static ItemManager GetInst()
	{
		if( inst == null )
			inst = new ItemManager();
	
		return inst;
	}
	
	public Object GetBuffUIObj()
	{
		return buffUIObj;
	}
	
	/// <summary>
	/// Results are cached by name, null ones included, so each path is loaded once.
	/// </summary>
	public Object GetItemObj(string name)
	{
		if( itemDic.ContainsKey(name) == false )
		{
			itemDic[name] = Resources.Load("Maps/item/" + name);
		}
		
		return itemDic[name];
	}
	
	private void LoadStoreItemCsv()
	{
		//csv load
		TextAsset textAsset = (TextAsset)Resources.Load("Csv/item");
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
			string name = values[fieldDic["name"]];
			int storeGold = int.Parse(values[fieldDic["gold"]]);
			// Only the value 1 means on sale. Any other integer gives false, and a non-number
			// throws.
			bool isSell = (int.Parse(values[fieldDic["isSell"]]) == 1) ? true : false;
			
			StoreItem item = new StoreItem(id, name, storeGold, isSell);
			storeItemMap[id] = item;
		}		
	}
	
	private void InitRandomItem()
	{
		// Active weights sum to 27, so HPPlus_S comes up 3 times in 27 and each other type 4 times
		// in 27.
		activeItemRateList.Add(new BuffItem(Buff.BuffType.HPPlus_S, 3));
		activeItemRateList.Add(new BuffItem(Buff.BuffType.SPPlus_S, 4));
		activeItemRateList.Add(new BuffItem(Buff.BuffType.NetAttack, 4));
		activeItemRateList.Add(new BuffItem(Buff.BuffType.Trap, 4));
		activeItemRateList.Add(new BuffItem(Buff.BuffType.Transparent, 4));
		activeItemRateList.Add(new BuffItem(Buff.BuffType.Acceleration, 4));
		activeItemRateList.Add(new BuffItem(Buff.BuffType.Scanner, 4));
		
		// Curse weights sum to 134. Each weight-20 type has 20/134, about 15 percent, while
		// ChangeNotMe and HPMinusAll_M have 7/134 each.
		cursedItemRateList.Add(new BuffItem(Buff.BuffType.ChangeNotMe, 7));
		cursedItemRateList.Add(new BuffItem(Buff.BuffType.HPMinusAll_S, 20));
		cursedItemRateList.Add(new BuffItem(Buff.BuffType.HPMinusAll_M, 7));
		cursedItemRateList.Add(new BuffItem(Buff.BuffType.SPMinusAll_S, 20));
		cursedItemRateList.Add(new BuffItem(Buff.BuffType.CtrlReverseAll_S, 20));
		cursedItemRateList.Add(new BuffItem(Buff.BuffType.ViewReverseAll_S, 20));
		cursedItemRateList.Add(new BuffItem(Buff.BuffType.SightDecreaseAll_S, 20));
		cursedItemRateList.Add(new BuffItem(Buff.BuffType.SpeedMinusAll_S, 20));
		
		// Equal weights give the two buff types even odds.
		randomItemRateList.Add(new BuffItem(Buff.BuffType.HPPlus_S, 1));
		randomItemRateList.Add(new BuffItem(Buff.BuffType.SPPlus_S, 1));
	}
	
	public Buff.BuffType RandomGetItem(ItemBox_obj.ItemBoxType type)
	{
		List<BuffItem> randRateList = null;
		
		if( type == ItemBox_obj.ItemBoxType.Buff )
			randRateList = randomItemRateList;
		else if( type == ItemBox_obj.ItemBoxType.Curse )
			randRateList = cursedItemRateList;
		else if( type == ItemBox_obj.ItemBoxType.Active )
			randRateList = activeItemRateList;
	
		int totalRate = 0;
		foreach(BuffItem resultItem in randRateList)
		{
			totalRate += resultItem.rate;
		}
	
		// Range on ints excludes the upper bound, so the roll is 1..totalRate.
		int r = Chemi.Random.Range(1, totalRate + 1);
		// Subtracting each weight in turn finds the entry whose range holds the roll. With the
		// buff table (1, 1), a roll of 1 reaches 0 at HPPlus_S. A roll of 2 leaves 1 after
		// HPPlus_S and reaches 0 at SPPlus_S.
		BuffItem pickItem = new BuffItem();
		foreach(BuffItem resultItem in randRateList)
		{
			pickItem = resultItem;
			r -= resultItem.rate;
			if( r <= 0 )
				break;
		}
	
		return pickItem.type;
	}
}
