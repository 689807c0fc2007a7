using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Singleton that loads every Csv/shop row into a list, in file order, when it is first requested.
/// </summary>
public class ShopManager {
	
	static ShopManager			instance = null;
	
	private List<Shop_BaseItem>		listShopItemData;
	
	public bool 					isHaveShopData; // 허가쿠폰이 로드된 후  true. 
	public bool						isShopDataLoadFinish;
	public bool 					isWaitForPayment;	// 구매 결제 진행 플래그
	public bool						isRefillHeart;	// Set by the status bar's refill buttons before the Shop opens.
	public bool						isRefillGem;
	public bool						isRefillGold;
	
	public ShopManager()
	{
		listShopItemData = new List<Shop_BaseItem>();
		
		LoadShopAllData();
	}
	
	public static ShopManager GetInst()
	{
		if(instance == null)	
			instance = new ShopManager();
		
		return instance;
	}
	
	private void LoadShopAllData()
	{
		TextAsset textAsset = (TextAsset)Resources.Load("Csv/shop");
		string text = textAsset.text;
		
		string[] lines =  text.Split('\n');
		Dictionary<string, int> columnOrder = SubUtil.SplitField(lines[0]);
		// Row 0 is the header; SplitField maps column names to positions, so columns may be
		// reordered but none may be renamed or dropped.
		for (int i = 1; i < lines.Length; i ++){
			
			string[] field = lines[i].Split(';');
			// A row whose first field is empty is skipped, which covers blank lines and the empty
			// string after a final newline.
			if (field.Length == 0 || field[0].CompareTo(string.Empty) == 0)
				continue;
			
			if (field[field.Length - 1].EndsWith('\r'))
				field[field.Length - 1] = field[field.Length - 1].Substring(0,  field[field.Length - 1].Length - 1);
			
			
			// Every numeric column goes through Parse, so one malformed or empty cell throws and
			// aborts loading of the whole shop.
			int id = int.Parse(field[columnOrder["id"]]);		
			int category		= int.Parse(field[columnOrder["category"]]);
			int good_type		= int.Parse(field[columnOrder["goodType"]]);
			int good_ref_id		= int.Parse(field[columnOrder["goodRefId"]]);
			int good_cnt		= int.Parse(field[columnOrder["goodCnt"]]);
			int buy_resource_type		= int.Parse(field[columnOrder["buyResourceType"]]);
			// The table writes "1.5" whatever the device's culture.
			float buy_resource_cnt		= float.Parse(field[columnOrder["buyResourceCnt"]], System.Globalization.CultureInfo.InvariantCulture);
			string name = field[columnOrder["name"]];	
			string title = field[columnOrder["title"]];	
			string explain = field[columnOrder["explain"]];	
			int img_type		= int.Parse(field[columnOrder["imgType"]]);
			

			Shop_BaseItem	_item = new Shop_BaseItem(id, category, name, title, explain, img_type, good_type, good_cnt, good_ref_id, buy_resource_type,buy_resource_cnt);

			// Duplicate ids are not checked; each row becomes its own entry.
			listShopItemData.Add(_item);
		}
	}
	
	public List<Shop_BaseItem> GetShopItemData()
	{
		// Returns the live list, so changes made by callers are seen by everyone who reads it.
		return listShopItemData;
	}
	
	public class Shop_BaseItem
	{
		public int 		ID;				// CSV의 행과 1:1 Matching
		public int 		Category; 		// 카테고리 Indexing
		public string   Name;
		public string   Title;
		public string   Explain;
		public int      ImgIndex;
		public int      GoodType;     // 상품 타입
		public int      GoodCnt;        // 상품 수  (백신,코인 등의 갯수일 떄, 캐릭터,펫,속성일 때는 기간)
		public int      GoodRefId; 		// RefID는 0이면 전체를 의미하고, 다른 숫자일 때는 특정 ID를 가진 캐릭, 속성 등을 의미함.
		public int      BuyResourceType; // 구매 타입 (우리의 경우 현금/골드/오브/옥션)
		public float    BuyResourceCnt;  // 구매 금액 - 코인 불림.
		
		public Shop_BaseItem(int id, int category, string name, string title, string explain, int image, int good_type, int good_cnt, int good_ref_id, int buy_resource_type, float buy_resource_cnt)
		{
			ID				= id;
			Category		= category;
			Name 			= name;
			Title 			= title;
			Explain 		= explain;
			ImgIndex 		= image;
			GoodType 		= good_type;
			GoodCnt 		= good_cnt;
			GoodRefId 		= good_ref_id;
			BuyResourceType = buy_resource_type;
			BuyResourceCnt 	= buy_resource_cnt;
		}
	}
}
