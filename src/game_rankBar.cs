/*
 * Fills one row of a ranking list with a player's rank, name, gold and ranking points, and marks
 * the row that belongs to the logged-in user. RefreshRankInfo writes the labels and keeps the gold
 * and ranking point values, which GetRewardGold and GetRewardRP return afterwards. Before the
 * first refresh both getters return 0.
 */
using UnityEngine;

public class game_rankBar : MonoBehaviour 
{
	// =================================================================================
	// Unity Function Area
	// =================================================================================
	
	void Start() 
	{
	}
	
	void Update() 
	{
	}

	//=====================================================
	// 돈
	//=====================================================
	public int GetRewardGold()
	{
		return m_nGold;
	}
	
	//=====================================================
	// 랭킹포인트
	//=====================================================
	public int GetRewardRP()
	{
		return m_nRankingPoint;
	}
	
	public void RefreshRankInfo(Unit unitInfo, int nRank, string sName, int nGold, int nRankingPoint)
	{
		// Stored first, so the getters report the values of the latest refresh even for a row that
		// is reused.
		m_nGold = nGold;
		m_nRankingPoint = nRankingPoint;
		
		Transform rankTransform = transform.FindChild("rank");
		rankTransform.GetComponent<UILabel>().text = nRank.ToString();
		
		Transform nameTransform = transform.FindChild("name");
		nameTransform.GetComponent<UILabel>().text = sName;
		
		Transform goldTransform = transform.FindChild("gold");
		// The value goes on the first child of the gold node, formatted by SubUtil.GetCommaNum
		// rather than plain ToString.
		goldTransform.GetChild(0).GetComponent<UILabel>().text = SubUtil.GetCommaNum(nGold);
		
		Transform rpTransform = transform.FindChild("rankingPoint");
		rpTransform.GetChild(0).GetComponent<UILabel>().text = SubUtil.GetCommaNum(nRankingPoint);
		
		// Compares by reference with the logged-in user's data; a reused row of another player
		// has the "me" marker switched off.
		if(unitInfo.user == UserManager.GetInst().myUser)
		{
			Transform meTransform = transform.FindChild("me");
			meTransform.gameObject.SetActive(true);
		}
		else
		{
			transform.FindChild("me").gameObject.SetActive(false);
		}
	}

  private int m_nGold = 0;
  private int m_nRankingPoint = 0;
}
