/*
 * Keeps the status bar in step with the player's level, exp, gem, gold and heart by comparing
 * cached copies against PlayerManager every frame. Its refill handlers set the matching
 * ShopManager flag and then load the Shop scene.
 */
using UnityEngine;

public class lobby_playerStatus : MonoBehaviour {
	private int before_level;
	private int before_exp;
	private int before_gem;
	private int before_gold;
	private int before_heart;

	// Use this for initialization
	void Start () {
		before_level = PlayerManager.GetInst().GetLevel();
		before_exp = PlayerManager.GetInst().GetExp();
		before_gem = PlayerManager.GetInst().GetGem();
		before_gold = PlayerManager.GetInst().GetGold();
		before_heart = PlayerManager.GetInst().GetHeart();
	}

	// Update is called once per frame
	void Update () {
		bool isChanged = false;

		// The else-if chain resyncs at most one value per frame. If gold and heart change
		// together, gold is caught this frame and heart on the next, and each triggers its own
		// refresh.
		if (before_level != PlayerManager.GetInst().GetLevel()) {
			before_level = PlayerManager.GetInst().GetLevel();
			isChanged = true;
		} else if (before_exp != PlayerManager.GetInst().GetExp()) {
			before_exp = PlayerManager.GetInst().GetExp();
			isChanged = true;
		} else if (before_gem != PlayerManager.GetInst().GetGem()) {
			before_gem = PlayerManager.GetInst().GetGem();
			isChanged = true;
		} else if (before_gold != PlayerManager.GetInst().GetGold()) {
			before_gold = PlayerManager.GetInst().GetGold();
			isChanged = true;
		} else if (before_heart != PlayerManager.GetInst().GetHeart()) {
			before_heart = PlayerManager.GetInst().GetHeart();
			isChanged = true;
		}

		if (isChanged) {
			PlayerManager.GetInst().RefreshStatusBar();
		}
	}

	public void OnRefillHeart()
	{
		ShopManager.GetInst().isRefillHeart = true;
		GoToShop ();
	}
	
	public void OnRefillGem()
	{
		ShopManager.GetInst().isRefillGem = true;
		GoToShop ();
	}

	public void OnRefillGold()
	{
		ShopManager.GetInst().isRefillGold = true;
		GoToShop ();
	}

	void GoToShop()
	{
		// The un-ready step runs only when the SceneMaker object carries a ready_sceneMaker and
		// the user is ready and not room master. Because the toggle only runs when isReady is
		// true, it always sets it false.
		ready_sceneMaker sceneMaker = GameObject.Find("SceneMaker").GetComponent<ready_sceneMaker>();
		if (sceneMaker != null) {		
			User user = UserManager.GetInst().myUser;
			if (user.isReady && !UserManager.GetInst().IsRoomMaster())
				user.isReady = !user.isReady;		
		}

		AutoFade.LoadLevel("Shop", 0.3f, 0.3f, Color.black);
	}
	
}
