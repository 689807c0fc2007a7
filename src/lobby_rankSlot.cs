/*
 * Fills one reusable rank-list cell from a friend entry. The bar background marks the local
 * player, and ranks 1 to 3 show a medal sprite while all other ranks show the number. The button
 * under child 5 shows a letter icon for the player, or a send icon that depends on whether the
 * friend allows messages.
 */
using UnityEngine;

public class lobby_rankSlot : UIReuseScrollViewCell {
	// Use this for initialization
	void Start () {	
	}
	
	// Update is called once per frame
	void Update () {
	}

	public override void UpdateData(IReuseCellData otData)
	{
		FriendSlotData friendSlotData = otData as FriendSlotData;
		
		// Data of any other type leaves the cell unchanged.
		if(friendSlotData == null)
		{
			return;
		}

		RefreshFriendSlot(friendSlotData.data);
	}

	public void RefreshFriendSlot(Friend friend)
	{
		Transform rootObj = transform;

		// Root
		if (friend.IsMe()) {
			rootObj.GetComponent<UISprite>().spriteName = "lobby_rankbar_me";
		} else {
			rootObj.GetComponent<UISprite>().spriteName = "lobby_rankbar";
		}

		// Rank
		if (friend.GetRank() >= 1 && friend.GetRank() <= 3) {
			rootObj.GetChild(0).gameObject.SetActive(true);
			rootObj.GetChild(1).gameObject.SetActive(false);
			rootObj.GetChild(0).GetComponent<UISprite>().spriteName = "lobby_medal" + friend.GetRank();
		} else {
			rootObj.GetChild(0).gameObject.SetActive(false);
			rootObj.GetChild(1).gameObject.SetActive(true);
			rootObj.GetChild(1).GetComponent<UILabel>().text = "" + friend.GetRank();

		}

		// Name
		rootObj.GetChild(3).GetComponent<UILabel>().text = friend.GetShowName();

		// Score
		rootObj.GetChild(4).GetComponent<UILabel>().text = SubUtil.GetCommaNum(friend.GetScore());

		// Message
		if (friend.IsMe()) {
			
			// Both the inner sprite and the button's normal sprite are set, so the icon holds when
			// the button returns to its normal state. Only the player's own icon is resized to its
			// pixel size.
			rootObj.GetChild(5).GetChild(0).GetComponent<UISprite>().spriteName = "lobby_letter_btn";
			rootObj.GetChild(5).GetComponent<UIButton>().normalSprite = "lobby_letter_btn";
			rootObj.GetChild(5).GetChild(0).GetComponent<UISprite>().MakePixelPerfect();

		} else {
					
			if (friend.IsAllowMsg()) {
				rootObj.GetChild(5).GetChild(0).GetComponent<UISprite>().spriteName = "lobby_send_btn";
				rootObj.GetChild(5).GetComponent<UIButton>().normalSprite = "lobby_send_btn";
			} else {
				rootObj.GetChild(5).GetChild(0).GetComponent<UISprite>().spriteName = "lobby_sendn_btn";
				rootObj.GetChild(5).GetComponent<UIButton>().normalSprite = "lobby_sendn_btn";
			}
		}
	}

}
