/*
 * Runs the character selection screen: it fills an NGUI grid with one thumbnail per known
 * character and scales the thumbnails by their distance from the centre. The centred thumbnail
 * sets the name, voice line and OK button label. OK either equips an owned character through the
 * "character/mount" request or starts a Soomla store purchase. When the purchase succeeds, the
 * character is registered through the "character/buy" request. The field prevCenterIndex is shared
 * by the centring callback, the OK handler and both web coroutines, so it must be set by OnCenter
 * before OK is used. indexList maps each grid position to a character id.
 */
using System.Net.Json;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Cloud.Analytics;
using Soomla.Store;
using System;
using System.Collections;

public class char_sceneMaker : MonoBehaviour
{
    public GameObject noticeObj;

	public GameObject waitingObj;
	public UIGrid scroll;
	
	/// <summary>
	/// Grid index of the thumbnail that is centred now; -1 until the first OnCenter call.
	/// </summary>
	private int prevCenterIndex;
	/// <summary>
	/// Character id for each grid child, in the same order the children were added, so that
	/// scroll.GetIndex results can index it directly.
	/// </summary>
	private List<int> indexList;
	
	public UILabel charName;
	public UILabel voiceComment;

	public GameObject prefabThumbnail;

	public UILabel goldLabel;
	
	public GameObject okBtn;
	
	void Start()
	{
		indexList = new List<int> ();

		prevCenterIndex = -1;
		
		// Paired with PopSceneStep in GoToBack, which picks the scene to return to.
		PlayerManager.GetInst().PushSceneStep("Char");
		
		scroll.GetComponent<UICenterOnChild>().onCenter = new UICenterOnChild.OnCenterCallback(OnCenter);
		scroll.GetComponent<UICenterOnChild>().onFinished = new SpringPanel.OnFinished(OnCenterFinished);
		
		RefreshCharScroll();
		StartCoroutine(AdjustCenterPos());
		
		RefreshScene();

		// The Soomla events are static, so these handlers are removed again in OnDestroy.
		StoreEvents.OnSoomlaStoreInitialized += OnSoomlaStoreInitialized;
		StoreEvents.OnMarketPurchase += OnMarketPurchase;
		StoreEvents.OnMarketPurchaseCancelled += OnMarketPurchaseCancelled;

		if (!SoomlaStore.Initialized) {
			// IStoreAssets를 구현하여 만들어진 클래스의 인스턴스를 넘겨줍니다.
			SoomlaStore.Initialize(new CashShopAssets());
		}
	}

	void Update()
	{
		// The back key only acts while BackBtn's collider is enabled; OnBack disables it, so a
		// second press during the fade does nothing.
		if (Input.GetKeyDown(KeyCode.Escape)) {
					if(GameObject.Find("BackBtn").GetComponent<BoxCollider>().enabled == true)
					{
						OnBack();
					}
				}

		// Each thumbnail shrinks with its distance from the clip centre, down to a floor of 0.4.
		// For example, with cellWidth 200 and an offset of 100, scale = 1 - min(0.6, 0.3) = 0.7.
		// The x scale is negated to mirror the sprite, and every axis is multiplied by 1.4.
		float distance = scroll.cellWidth;

		float maxSize = 0.6f;
		Vector3 centerPos = scroll.transform.parent.GetComponent<UIPanel> ().clipOffset;
		
		for(int i=0; i<scroll.GetChildList().Count; i++)
		{
			Transform t = scroll.GetChild(i);

			float offset = UnityEngine.Mathf.Abs(t.localPosition.x - centerPos.x);							
			float scale = 1.0f - UnityEngine.Mathf.Min(maxSize, (maxSize * offset / distance));
			t.localScale = new Vector3(1.4f * scale * -1, 1.4f * scale, 1.4f * scale);
		}
	}

	public void OnSoomlaStoreInitialized() {
		SoomlaStore.StartIabServiceInBg();
	}
	void OnDestroy()
	{
		// Detaching here keeps the static store events from calling into a destroyed component.
		SoomlaStore.StopIabServiceInBg();
		StoreEvents.OnSoomlaStoreInitialized -= OnSoomlaStoreInitialized;
		StoreEvents.OnMarketPurchase -= OnMarketPurchase;
		StoreEvents.OnMarketPurchaseCancelled -= OnMarketPurchaseCancelled;
	}
	
	/// <summary>
	/// Called by Soomla after a successful store purchase. It reports the purchase to Unity
	/// Analytics and the pay log at a fixed price, then registers the character with the game
	/// server.
	/// </summary>
	public void OnMarketPurchase(PurchasableVirtualItem pvi, String payload, Dictionary<string, string> extra){
		Debug.Log ("구매 성공 ");

		string purchaseToken = string.Empty;
		if (extra.ContainsKey ("purchaseToken"))
			purchaseToken = extra ["purchaseToken"];

		string orderId = string.Empty;
		if (extra.ContainsKey ("orderId"))
			orderId = extra ["orderId"];

		decimal price = new decimal (0);
		string priceCode = string.Empty;
		if (PlayerManager.GetInst ().countryCode == "KR") {
			price = new decimal (1000);
			priceCode = "KRW";
		} else {
			// Uses the decimal(lo, mid, hi, isNegative, scale) constructor, giving 99 with scale
			// 2, which is 0.99.
			price = new decimal (99, 0, 0, false, 2);
			priceCode = "USD";
		}

		// 유니티 애널리틱스
		UnityAnalytics.Transaction (pvi.ItemId, price, priceCode, orderId, purchaseToken);

		// php 애널리틱스
		StartCoroutine (SendPayLog (PlayerManager.GetInst ().GetId(), pvi.ItemId, priceCode, (double)price, orderId, purchaseToken));

		StartCoroutine (RequestWebCharBuy ());
	}

	/// <summary>
	/// Sends the purchase details as query parameters of a GET request. The response is awaited but
	/// not inspected.
	/// </summary>
	IEnumerator SendPayLog(string theUserId, string theItemId, string theCurrencyCode, double thePrice, string theOrderId, string thePurchaseToken) {
		string theCountryCode = PlayerManager.GetInst ().countryCode;
		
		string platform = "etc";
		platform = "Android";
		
		string theUrl = "http://paylog.example/send_paylog.php?user_id=" + theUserId + "&item_id=" + theItemId + "&currency=" + theCurrencyCode + "&amount=" + thePrice + "&order_id=" + theOrderId + "&token_id=" + thePurchaseToken;
		theUrl += "&country=" + theCountryCode;
		theUrl += "&platform=" + platform;
		
		WWW www = new WWW(theUrl);
		yield return www;
	}

	public void OnMarketPurchaseCancelled(PurchasableVirtualItem pvi) {
		Debug.Log ("구매 취소 ");

		// Hides the waiting overlay that OnCharacterChoiceOk showed before BuyItem was called.
		waitingObj.SetActive(false);
		OpenOkBox ("캐릭터 구매에 실패했습니다.");
		
	}
	
	IEnumerator AdjustCenterPos()
	{
		// Waits until the end of the frame, so the grid laid out by RefreshCharScroll has its
		// positions before centring.
		yield return new WaitForEndOfFrame();
		
		int charId = PlayerManager.GetInst().GetCurCharacter().GetChar().GetId();
		int index = indexList.IndexOf(charId);
		
		// A very high spring strength makes the jump to the current character effectively instant.
		// The normal strength is restored afterwards so that user drags animate.
		scroll.GetComponent<UICenterOnChild>().springStrength = 1000f;
		scroll.GetComponent<UICenterOnChild>().CenterOn(scroll.GetChild(index));
		scroll.GetComponent<UICenterOnChild>().springStrength = 8.0f;
	}
	
	public void OnCenter(GameObject go)
		{
			int CenterIndex = scroll.GetIndex(go.transform);
			
			// Repeated callbacks for the same child are ignored, so the sound and the labels only
			// change when the selection moves.
			if(prevCenterIndex != CenterIndex)
			{
				SoundManager.GetSingleton().PlayShot("snd_chr_select");
				
				
				prevCenterIndex = CenterIndex;
				
				int charId = indexList[CenterIndex];
				Character chara = CharManager.GetInst().GetCharInfo(charId);
				
				if(PlayerManager.GetInst().IsExistCharacter(charId))
				{
					charName.text = LanguageManager.GetInst().GetText("CHARNAME_"+chara.GetId());
					voiceComment.text = "\""+LanguageManager.GetInst().GetText("CHARVOICE_"+chara.GetId())+"\"";
					okBtn.transform.FindChild("Label").GetComponent<UILabel>().text = LanguageManager.GetInst().GetText("OK");
				}
				else
				{
					// A character that is not owned but has both store prices is buyable, so its
					// name and the price label are shown. Otherwise it stays hidden as "???".
					if(chara.GetPriceByGoogle() > 0 && chara.GetPriceByApple() > 0)
					{
						charName.text = LanguageManager.GetInst().GetText("CHARNAME_"+chara.GetId());
						okBtn.transform.FindChild("Label").GetComponent<UILabel>().text = LanguageManager.GetInst().GetText("CHARACTER_PRICE");
					}
					else
					{
						charName.text = "???";
						okBtn.transform.FindChild("Label").GetComponent<UILabel>().text = LanguageManager.GetInst().GetText("OK");
					}
					
					voiceComment.text = "\"...........\"";
				}
			}
		}
	
	/// <summary>
	/// There are four outcomes. An owned character other than the current one is mounted on the
	/// server. The current character just goes back. A buyable character starts a store purchase,
	/// whose result arrives in OnMarketPurchase or OnMarketPurchaseCancelled. Anything else goes
	/// back.
	/// </summary>
	public void OnCharacterChoiceOk()
	{
		int charId = indexList[prevCenterIndex];
		
		if(PlayerManager.GetInst().IsExistCharacter(charId))
		{
			if(charId != PlayerManager.GetInst().GetCurCharacter().GetChar().GetId())
			{
				waitingObj.SetActive(true);
				
				StartCoroutine(RequestWebCharMount());
			}
			else
			{
				OnBack();
			}
		}
		else
		{
			Character charData = CharManager.GetInst().GetCharInfo(charId);
			
			if(charData.GetPriceByGoogle() > 0 && charData.GetPriceByApple() > 0)
			{
				waitingObj.SetActive(true);
				// 구매 처리
				StoreInventory.BuyItem("char_good_"+charId);
			}
			else
			{
				OnBack();
			}
		}
	}
	
	public void OnCenterFinished()
	{
	}
	
	public void OnBack()
	{
		GameObject.Find("BackBtn").GetComponent<BoxCollider>().enabled = false;
		GoToBack();
	}
	
	void GoToBack()
	{
		AutoFade.LoadLevel(PlayerManager.GetInst().PopSceneStep(), 0.3f, 0.3f, Color.black);
	}

	/// <summary>
	/// The notice's second child holds the label and buttons. opencommit shows the Cancel and
	/// Upgrade pair; otherwise the single Ok button is shown.
	/// </summary>
	void OpenOkBox(string str, bool opencommit=false)
	{
		noticeObj.SetActive(true);
		noticeObj.transform.GetChild(1).FindChild("noticeLabel").GetComponent<UILabel>().text = str;
		if(opencommit == true){
			noticeObj.transform.GetChild(1).FindChild("CancelBtn").gameObject.SetActive(true);
			noticeObj.transform.GetChild(1).FindChild("UpgradeBtn").gameObject.SetActive(true);
		}else{
			noticeObj.transform.GetChild(1).FindChild("OkBtn").gameObject.SetActive(true);
		}


	}
	/// <summary>
	/// Hides all three buttons, so the next OpenOkBox shows only the ones it enables.
	/// </summary>
	public void OnOkBoxOkBtnClick()
	{
		noticeObj.transform.GetChild(1).FindChild("OkBtn").gameObject.SetActive(false);
		noticeObj.transform.GetChild(1).FindChild("CancelBtn").gameObject.SetActive(false);
		noticeObj.transform.GetChild(1).FindChild("UpgradeBtn").gameObject.SetActive(false);
		noticeObj.SetActive(false);
		
	}


	void RefreshCharScroll()
	{
		// Clears the list first, so that indexList and the grid children are rebuilt in step.
		indexList.Clear ();

		int childCount = scroll.transform.childCount;
		
		for(int i=0; i<childCount; i++)
		{
			// Always takes child 0, because DestroyImmediate removes it at once and the next child
			// shifts into index 0.
			Transform child = scroll.transform.GetChild(0);
			UnityEngine.Object.DestroyImmediate(child.gameObject);		
		}
		
		foreach(KeyValuePair<int, Character> item in CharManager.GetInst().GetCharMap())
		{
			GameObject img = NGUITools.AddChild(scroll.gameObject, prefabThumbnail);
			indexList.Add (item.Key);

			img.AddComponent<UIDragScrollView>();

						img.GetComponent<UISprite>().spriteName = "char_" + item.Value.GetName() + "_thumnail";
						img.GetComponent<UISprite>().MakePixelPerfect();
						
						// Thumbnails of characters the player does not own are tinted. Buyable
						// ones are dark grey and unbuyable ones are black.
						if(!PlayerManager.GetInst().IsExistCharacter(item.Value.GetId()))
						{
							if(item.Value.GetPriceByGoogle() > 0 && item.Value.GetPriceByApple() > 0)
				            	img.GetComponent<UISprite>().color = new Color(0.2f, 0.2f, 0.2f);
							else
								img.GetComponent<UISprite>().color = Color.black;
						}

				}
		scroll.Reposition ();
	}
	
	void RefreshScene()
	{
		goldLabel.text = PlayerManager.GetInst().GetGold().ToString();
		
		// Writes "owned/total", for example 3/10 when the player owns 3 of the 10 known
		// characters.
		int curCnt = 0;
		int totalCnt = 0;

		foreach(KeyValuePair<int, Character> item in CharManager.GetInst().GetCharMap())
		{
			totalCnt++;
		}

		foreach(CharacterOwn item in PlayerManager.GetInst().GetCharacterList())
		{
			curCnt++;
		}

		string str = curCnt + "/" + totalCnt;

		GameObject.Find("UI Root/Panel1/CharCount").GetComponent<UILabel>().text = str;

	}

	IEnumerator RequestWebCharBuy()
	{
		// Buys the character that is centred when the coroutine starts.
		int charId = indexList[prevCenterIndex];
		
		JsonObjectCollection jsonObject = new JsonObjectCollection();
		jsonObject.Add(new JsonNumericValue("csvId", charId));
		
		string strUrl = "character/buy";
		
		WWW www = WServer.GetInst().RequestT(strUrl, jsonObject.ToString());
		yield return www;
		
		if(www.error != null)
		{
			waitingObj.SetActive(false);
			OpenOkBox(www.error);
			
			PlayerManager.GetInst().WebRequestNetError(www, strUrl);
		}
		else
		{
			bool res = PlayerManager.GetInst().ParseCharBuyData(www.text);
			if(res)
			{
				waitingObj.SetActive(false);

				// Rebuilds the grid so the newly owned thumbnail loses its tint.
				RefreshCharScroll();
				okBtn.transform.FindChild("Label").GetComponent<UILabel>().text = LanguageManager.GetInst().GetText("OK");
				
				var events = new Dictionary<string, object>  {{"charId", "charId:"+charId.ToString()}};
				UnityAnalytics.CustomEvent("CharacterBuy", events);
				
				// Passes the updated owned count to the quest check.
				QuestTable.GetInst().QuestCheckCharCnt(PlayerManager.GetInst().GetCharacterList().Count);
				
				RefreshScene();
			}
			else
			{
		        print("CharbuyFail");
				waitingObj.SetActive(false);

				OpenOkBox("캐릭터 구매에 실패했습니다.");

				PlayerManager.GetInst().WebRequestError(www, strUrl);
			}
		}
	}
	
	IEnumerator RequestWebCharMount()
	{
		int charId = indexList[prevCenterIndex];
		
		JsonObjectCollection jsonObject = new JsonObjectCollection();
		jsonObject.Add(new JsonNumericValue("csvId", charId));
		
		string strUrl = "character/mount";
		
		WWW www = WServer.GetInst().RequestT(strUrl, jsonObject.ToString());
		yield return www;
		
		if(www.error != null)
		{
			waitingObj.SetActive(false);
			OpenOkBox(www.error);
			PlayerManager.GetInst().WebRequestNetError(www, strUrl);
		}
		else
		{
			bool res = PlayerManager.GetInst().ParseCharMountData(www.text);
			if(res)
			{
				// On success the current character is switched locally and the scene is left, so
				// the waiting overlay is not hidden here.
				PlayerManager.GetInst().SetCurCharacter(charId);
				OnBack();
			}
			else
			{
		        print("CharMountFail");
				waitingObj.SetActive(false);

				OpenOkBox("캐릭터 장착에 실패했습니다.");

				PlayerManager.GetInst().WebRequestError(www, strUrl);
			}
		}
	}
}
