/*
 * Shows one room slot: the player's character thumbnail, id and country flag, or a waiting
 * placeholder when no user fills it.
 */
using UnityEngine;

public class char_charSlot : MonoBehaviour {

	UISprite m_charThumbnail;
	UILabel m_userID;
	UISprite m_nationFlag;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	/// <summary>
	/// The child widgets are looked up on first use and kept; a country code with no flag sprite
	/// falls back to the "none" flag.
	/// </summary>
	public void RefreshInfo(User user)
	{
		if (m_charThumbnail == null) 
		{
			m_charThumbnail = GetComponent<UISprite>();
			m_userID = transform.FindChild("userId").GetComponent<UILabel>();
			m_nationFlag = transform.FindChild("nation").GetComponent<UISprite>();
		}
	
		if (user == null) // wait
		{
			m_charThumbnail.spriteName = "result_lose_thumbnail";
			m_charThumbnail.MakePixelPerfect();
			m_userID.text = "Waiting..";
			m_nationFlag.gameObject.SetActive(false);
		}
		else 
		{
			m_charThumbnail.spriteName = "char_" + user.charOwn.GetChar().GetName() + "_thumnail";
			m_charThumbnail.MakePixelPerfect();
			m_userID.text = user.id;
			string ccode = user.country;
			if (SubUtil.IsExistFlag(ccode) == false) 
			{
				ccode = "none";
			}
			m_nationFlag.spriteName = "game_flag_" + ccode;
			m_nationFlag.gameObject.SetActive(true);
		}
	}
}
