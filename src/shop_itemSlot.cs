/*
 * Fills one shop slot's widgets from the values passed to RefreshSlot: the background and badge
 * sprites, an optional badge text, the item picture, an amount label, a currency icon and a price.
 * The price uses the #,##0 pattern, so 1500 shows as 1,500 and 0.99 rounds to 1. Start looks up
 * the shop scene object at /SceneMaker.
 */
using UnityEngine;
using Soomla;
using Soomla.Store;

public class shop_itemSlot : MonoBehaviour
{
    shop_sceneMaker sceneMaker;
    public ShopManager.Shop_BaseItem baseItem;

    void Start()
    {
        sceneMaker = GameObject.Find("/SceneMaker").GetComponent<shop_sceneMaker>();
    }

    void Update () {
	
	}

    public void OnClick()
    {
    }

    public void RefreshSlot(int type, int nameType, string textBadge, string spriteName, string number, int coinType, float price) {
        //typeSetting
		
        if(type == 0) {
			// type 0 gets the plain slot background; any other value gets the character slot
			// background.
			GetComponent<UISprite>().spriteName = "shop_slot";
		}
		else {
			GetComponent<UISprite>().spriteName = "shop_slot_char";
		}
		
		//nameType
		if(nameType == 0) {
		    transform.FindChild("badge").GetComponent<UISprite>().spriteName = "shop_slot_name1";
		}
		else {
			transform.FindChild("badge").GetComponent<UISprite>().spriteName = "shop_slot_name2";
		}
		
		//textBadge
		if(textBadge != string.Empty) {
			// An empty badge text hides the whole badge, including the sprite that nameType chose
			// above.
			transform.FindChild("badge").gameObject.SetActive(true);
			transform.FindChild("badge/Label").GetComponent<UILabel>().text = textBadge;
		}
		else {
			transform.FindChild("badge").gameObject.SetActive(false);
		}
			
		//spriteName
		transform.FindChild("Sprite1").GetComponent<UISprite>().spriteName = spriteName;
        // Resizing to the sprite's pixel size lets each picture keep its own dimensions in the
        // slot.
        transform.FindChild("Sprite1").GetComponent<UISprite>().MakePixelPerfect();
		
		//goldNumber
        transform.FindChild("Label").GetComponent<UILabel>().text = number;
		
		//coinType
		if(coinType == 2) {
			// Gold (2) and gem (1) icons come from the atlas of the lobby background found at UI
			// Root/Panel1/mainBg, 3 uses the slot's own atlas, and any other value leaves the icon
			// as it was.
			transform.FindChild("buyBtn/Sprite").GetComponent<UISprite>().atlas = GameObject.Find("UI Root/Panel1/mainBg").GetComponent<UISprite>().atlas;
			transform.FindChild("buyBtn/Sprite").GetComponent<UISprite>().spriteName = "lobby_gold";
		}
		else if(coinType == 1) {
			transform.FindChild("buyBtn/Sprite").GetComponent<UISprite>().atlas = GameObject.Find("UI Root/Panel1/mainBg").GetComponent<UISprite>().atlas;
			transform.FindChild("buyBtn/Sprite").GetComponent<UISprite>().spriteName = "lobby_gem";
		}
		else if(coinType == 3) {
			transform.FindChild("buyBtn/Sprite").GetComponent<UISprite>().atlas = GetComponent<UISprite>().atlas;
			transform.FindChild("buyBtn/Sprite").GetComponent<UISprite>().spriteName = "shop_price";
		}
		
		//coinSprite
		transform.FindChild("buyBtn/Sprite").GetComponent<UISprite>().MakePixelPerfect();
		
		//price
		transform.FindChild("buyBtn/Label").GetComponent<UILabel>().text = price.ToString("#,##0");
		
	}
}
