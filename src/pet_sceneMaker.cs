/*
 * Runs the pet screen: a grid with one slot per pet in the catalogue, a detail panel for the
 * inspected pet, and buy, upgrade, sell and mount requests to the web server. SelectPetSlot is the
 * hub: it records inspectPet, makes an owned pet the current pet, refreshes the detail panel,
 * works out the price into needResource and rebuilds the grid. RefreshPetInfo sets imageBtn, which
 * the price step and UpgradeBtnClick then read, so it must run first. Leaving the scene with a
 * current pet different from curShowPet sends a mount request before the previous scene loads.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Timers;
using System.Net.Json;

public class pet_sceneMaker : MonoBehaviour {
	public UIGrid petGrid;
	public GameObject slotPref;
	public GameObject selectedPetSlot;
	public GameObject upgradeButton;
	public GameObject infoPanel;
	
	/// <summary>
	/// Pet shown in the detail panel; set only by SelectPetSlot and read by the buy, upgrade and
	/// sell requests.
	/// </summary>
	private Pet inspectPet;
	
	public UIPanel sellDialog;
	public UIGrid skillGrid;
	public UILabel nameLabel;
	public UILabel descrLabel;
	public UILabel priceLabel;
	/// <summary>
	/// Cost of the button's action as set by SelectPetSlot: upgrade gold when imageBtn is 1, the
	/// gem or gold price when it is 2.
	/// </summary>
	private int needResource;
	/// <summary>
	/// 1 means level-up mode for an owned pet and 2 means buy mode; RefreshPetInfo leaves it
	/// unchanged for a null pet.
	/// </summary>
	private int imageBtn;
	public GameObject settingSpr;
	public GameObject levelPanel;
	/// <summary>
	/// Current pet when the scene opened or after a sale; OnBack compares it with the current pet
	/// to decide whether a mount request is needed.
	/// </summary>
	private PetOwn curShowPet;
	
	public GameObject okPanel;
	
	
	void Start () {
		Init();
	}
	
	void Init () {
		PetOwn curPet = PlayerManager.GetInst().GetCurPet();
		if(curPet != null){
			SelectPetSlot(curPet.GetPet());
		}else{
			SelectPetSlot(null);
		}
		curShowPet = curPet;
		RefreshPetList();
		PlayerManager.GetInst().RefreshStatusBar();
		// Pairs with PopSceneStep in GoToBack.
		PlayerManager.GetInst().PushSceneStep("Pet");
	}
	
	// Update is called once per frame
	void Update () {
		// Escape acts only while the back button's collider is enabled, and OnBack disables it, so
		// presses during the mount request are ignored.
		if( Input.GetKeyDown( KeyCode.Escape ) && GameObject.Find("BackBtn").GetComponent<BoxCollider>().enabled == true){
			OnBack();
		}
	}
	
	public void OnBack(){
		GameObject.Find("BackBtn").GetComponent<BoxCollider>().enabled = false;
		// Reference comparison: selecting another owned pet changes the current pet, so the server
		// is told to mount it before leaving.
		if(curShowPet != PlayerManager.GetInst().GetCurPet()){
			settingSpr.SetActive(true);
			StartCoroutine(RequestWebPetMount());
		}else{
			GoToBack();
		}
	}
	void GoToBack(){
		AutoFade.LoadLevel(PlayerManager.GetInst().PopSceneStep(),0.3f,0.3f,Color.black);
	}
	
	private void RefreshPetInfo(Pet csvPet){
		
		// Hides every skill row and clears the texts first, so a null pet or a pet with fewer
		// skills leaves no rows from the previous pet.
		foreach(Transform childTransform in skillGrid.GetChildList()){
			childTransform.gameObject.SetActive(false);
		}
		
		nameLabel.text = string.Empty;
		descrLabel.text = string.Empty;
		
		infoPanel.SetActive(false);
		upgradeButton.SetActive(false);
		levelPanel.transform.GetChild(0).gameObject.SetActive(false);
		levelPanel.transform.GetChild(1).gameObject.SetActive(false);		
				
		if(csvPet == null){
			return;
		}
		
		if(PlayerManager.GetInst().GetPetMap().ContainsKey(csvPet.GetId())){
			//레벨업 버튼
			upgradeButton.transform.GetChild(0).GetComponent<UISprite>().spriteName = "pet_lvup_btn";
			upgradeButton.transform.GetChild(0).GetChild(0).GetComponent<UILabel>().text = "레벨 업";
			upgradeButton.transform.GetComponent<UIButton>().normalSprite = "pet_lvup_btn";
			
			imageBtn = 1;
			PetOwn petOwn = PlayerManager.GetInst().GetPetMap()[csvPet.GetId()];
			// The level-up button appears only below max level; at max it stays hidden from the
			// reset above.
			if(petOwn.GetLevel() < csvPet.GetMaxLevel()){
				upgradeButton.SetActive(true);
			}
			infoPanel.SetActive(true);
			levelPanel.transform.GetChild(0).gameObject.SetActive(true);
			levelPanel.transform.GetChild(0).GetComponent<UILabel>().text = "펫 레벨 : " + petOwn.GetLevel() + " / "+ csvPet.GetMaxLevel();
			// Fill ratio of the level bar; level 3 of max 10 gives 0.3.
			float progress = (float)petOwn.GetLevel() / (float)csvPet.GetMaxLevel();
			
			levelPanel.transform.GetChild(1).gameObject.SetActive(true);
			levelPanel.transform.GetChild(1).GetComponent<UIProgressBar>().value = progress;
		}else{
			//구매버튼
			if(csvPet.GetLimitLevel() > PlayerManager.GetInst().GetLevel()){
				upgradeButton.transform.GetChild(0).GetComponent<UISprite>().spriteName = "pet_buygem_btn";
				upgradeButton.transform.GetComponent<UIButton>().normalSprite = "pet_buygem_btn";
			}else{
				upgradeButton.transform.GetChild(0).GetComponent<UISprite>().spriteName = "pet_buygold_btn";
				upgradeButton.transform.GetComponent<UIButton>().normalSprite = "pet_buygold_btn";
			}
			upgradeButton.transform.GetChild(0).GetChild(0).GetComponent<UILabel>().text = "구 매";
			
			imageBtn = 2;
			infoPanel.SetActive(false);
			upgradeButton.SetActive(true);
		}
		

		nameLabel.text = csvPet.GetName();
		descrLabel.text = csvPet.GetExplain();
		
		int i = 0;
		PetOwn curMountPet = PlayerManager.GetInst().GetCurPet();
		Dictionary<Skill.SkillType,Skill> skillMap = csvPet.GetSkillMap();
		foreach(KeyValuePair<Skill.SkillType,Skill> pair in skillMap){
			SkillManager.SkillData skillData = SkillManager.GetInst().GetSkillData((int)pair.Value.GetSkillType());
			string sSkillName = skillData.explain;
			
			float fShowValue = 0f;
			float maxValue = 100.0f;
			int maxLv = ExpTable.GetInst().GetPetMaxLevel(csvPet.GetId());
			
			// The mounted pet shows its own skill value; other pets show the skill's minimum.
			if(curMountPet != null && curMountPet.GetPet() == csvPet){
				fShowValue = curMountPet.GetSkillShowValue(0,pair.Value.GetSkillType());
			}else{
				fShowValue = pair.Value.GetShowValueMin(0);
			}
			
			// Rows are taken by position from rows already in the skill grid, one per skill.
			Transform childTransform = skillGrid.GetChild(i);
			childTransform.gameObject.SetActive(true);
			childTransform.FindChild("name").GetComponent<UILabel>().text = sSkillName;
			childTransform.FindChild("skillBar").GetComponent<UIProgressBar>().value 
					= Mathf.Clamp01(fShowValue / maxValue);
			childTransform.FindChild("value").GetComponent<UILabel>().text = fShowValue.ToString();
			
			i++;
		}
		
		
	}
	
	public void UpgradeBtnClick(){
		// Level-up mode always pays gold; only buy mode reruns the gem-or-gold test.
		int costType = 2;
		if(imageBtn == 2){
			if(inspectPet.GetLimitLevel() > PlayerManager.GetInst().GetLevel()){
				costType = 1;
			}else{
				costType = 2;
			}
		}
		if(costType == 1){
			if(!PlayerManager.GetInst().isCheckGem(needResource)){
				OpenOkBox("젬이 부족합니다.");
				return;
			}
		}else if(costType == 2){
			if(!PlayerManager.GetInst().isCheckGold(needResource)){
				OpenOkBox("골드가 부족합니다.");
				return;
			}
		}
		
		// settingSpr stays visible while a request runs.
		if(imageBtn == 1){
			settingSpr.SetActive(true);
			StartCoroutine(RequestWebPetUpgrade());
		}else if(imageBtn ==2){
			settingSpr.SetActive(true);
			StartCoroutine(RequestWebPetBuy());
		}
	}
	
	void OpenOkBox(string text){
		okPanel.SetActive(true);
		okPanel.transform.GetChild(1).FindChild("noticeLabel").GetComponent<UILabel>().text = text;
	}
	
	public void OnOkPanelOkBtnClick(){
		okPanel.SetActive(false);
	}
	
	
	IEnumerator RequestWebPetBuy(){
		JsonObjectCollection collection = new JsonObjectCollection();
		collection.Add(new JsonNumericValue("csvId", inspectPet.GetId()));
		
		
		Pet buyPet = this.inspectPet;
		int resourceType = 0;
		// Sent as resourceType: 1 for gems, 2 for gold, matching the cost type chosen in
		// UpgradeBtnClick.
		if(buyPet.GetLimitLevel() > PlayerManager.GetInst().GetLevel()){
			resourceType = 1;
		}
		else{
			resourceType = 2;
		}
		
		collection.Add(new JsonNumericValue("resourceType", (int)resourceType));
		
		string reqUrl = "pet/buy";
		WWW reqWWW = WServer.GetInst().RequestT(reqUrl,collection.ToString());
		yield return reqWWW;
		print(reqWWW.url);
		
		//에러
		if(reqWWW.error != null){
			settingSpr.SetActive(false);
			OpenOkBox(reqWWW.error);
			PlayerManager.GetInst().WebRequestNetError(reqWWW,reqUrl);
			yield break;
		}
		bool result = PlayerManager.GetInst().ParsePetBuyData(reqWWW.text);
		//통신 성공시
		if(result == true){
			settingSpr.SetActive(false);
			RefreshPetList();
			// Reselecting the bought pet also runs the ownership check in SelectPetSlot, which
			// makes an owned pet the current pet.
			SelectPetSlot(inspectPet);
		}else{
			print("PetBuyFail");
			settingSpr.SetActive(false);
			OpenOkBox("펫 구매에 실패했습니다.");
			PlayerManager.GetInst().WebRequestError(reqWWW,reqUrl);
		}
	}	
	IEnumerator RequestWebPetMount(){
		JsonObjectCollection collection = new JsonObjectCollection();
		// Sends the current pet, which SelectPetSlot last set.
		collection.Add(new JsonStringValue("id", PlayerManager.GetInst().GetCurPet().GetId()));
		
		string reqUrl = "pet/mount";
		WWW reqWWW = WServer.GetInst().RequestT(reqUrl,collection.ToString());
		yield return reqWWW;
		
		//에러
		if(reqWWW.error != null){
			// The back button is enabled again on failure, so the player can retry leaving.
			GameObject.Find("BackBtn").GetComponent<BoxCollider>().enabled = true;
			settingSpr.SetActive(false);
			OpenOkBox(reqWWW.error);
			PlayerManager.GetInst().WebRequestNetError(reqWWW,reqUrl);
			yield break;
		}
		//네트워크에 문제가 없을 경우 받아온 데이터를 해석합니다.
		else{	
			bool result = PlayerManager.GetInst().ParsePetMountData(reqWWW.text);
			//통신 성공시
			if(result == true){
				GoToBack();
			}else{
				print("PetMountFail");
				GameObject.Find("BackBtn").GetComponent<BoxCollider>().enabled = true;
				settingSpr.SetActive(false);
				OpenOkBox("펫 장착에 실패했습니다.");
				PlayerManager.GetInst().WebRequestError(reqWWW,reqUrl);
			}
		}
	}		
	IEnumerator RequestWebPetUpgrade(){
		
		// imageBtn is 1 only for owned pets, so in level-up mode this lookup finds the inspected
		// pet.
		PetOwn upgradePetOwn = PlayerManager.GetInst().GetPetMap()[inspectPet.GetId()];
		
		JsonObjectCollection collection = new JsonObjectCollection();
		collection.Add(new JsonStringValue("id", upgradePetOwn.GetId()));
		
		string reqUrl = "pet/upgrade";
		WWW reqWWW = WServer.GetInst().RequestT(reqUrl,collection.ToString());
		yield return reqWWW;
		
		//에러
		if(reqWWW.error != null){
			settingSpr.SetActive(false);
			OpenOkBox(reqWWW.error);
			PlayerManager.GetInst().WebRequestNetError(reqWWW,reqUrl);
			yield break;
		}
		//네트워크에 문제가 없을 경우 받아온 데이터를 해석합니다.
		else{
			bool result = PlayerManager.GetInst().ParsePetUpData(reqWWW.text);
			//통신 성공시
			if(result == true){
				settingSpr.SetActive(false);
				RefreshPetList();
				OpenOkBox(inspectPet.GetName() + "\n" +"레벨 "+ upgradePetOwn.GetLevel() + " 으로 레벨업!");
				SelectPetSlot(inspectPet);
			}else{
				print("PetUpFail");
				settingSpr.SetActive(false);
				OpenOkBox("펫 강화에 실패했습니다.");
				PlayerManager.GetInst().WebRequestError(reqWWW,reqUrl);
			}
		}
	}
		
	
	/////// 팔기
	public void SellBtnClick(){
		sellDialog.gameObject.SetActive(true);
		// Reads the owned entry for the inspected pet and shows its sell price with comma
		// grouping.
		PetOwn sellPet = PlayerManager.GetInst().GetPetMap()[inspectPet.GetId()];
		sellDialog.transform.GetChild(1).FindChild("noticeLabel").GetComponent<UILabel>().text = sellPet.GetPet().GetName()+" 펫을\n"
													+SubUtil.GetCommaNum(sellPet.GetSellPrice())+" 골드에 판매합니다.";
	}
	public void OnCloseSellDialog(){
		sellDialog.gameObject.SetActive(false);
	}
	public void OnSellPet(){
		settingSpr.SetActive(true);
		StartCoroutine(RequestWebPetSell());
	}
	IEnumerator RequestWebPetSell(){
		PetOwn sellPetOwn = PlayerManager.GetInst().GetPetMap()[inspectPet.GetId()];
		
		JsonObjectCollection collection = new JsonObjectCollection();
		collection.Add(new JsonStringValue("id", sellPetOwn.GetId()));
		// The sale price is sent along with the pet id.
		collection.Add(new JsonNumericValue("sellGold", sellPetOwn.GetSellPrice()));
		
		string reqUrl = "pet/sell";
		WWW reqWWW = WServer.GetInst().RequestT(reqUrl,collection.ToString());
		yield return reqWWW;
		//에러
		if(reqWWW.error != null){
			settingSpr.SetActive(false);
			OnCloseSellDialog();
			OpenOkBox(reqWWW.error);
			PlayerManager.GetInst().WebRequestNetError(reqWWW,reqUrl);
			yield break;
		}
		//네트워크에 문제가 없을 경우 받아온 데이터를 해석합니다.
		else{
			bool result = PlayerManager.GetInst().ParsePetSellData(reqWWW.text);
			
			//통신 성공시
			if(result == true){
				settingSpr.SetActive(false);
				OnCloseSellDialog();
				RefreshPetList();
				SelectPetSlot(inspectPet);
				// Resyncing curShowPet keeps OnBack from sending a mount request for a change that
				// came from the sale.
				this.curShowPet = PlayerManager.GetInst().GetCurPet();
			}else{
				print("PetSellFail");
				settingSpr.SetActive(false);
				OnCloseSellDialog();
				OpenOkBox("펫 판매에 실패했습니다.");
				PlayerManager.GetInst().WebRequestError(reqWWW,reqUrl);
			}
		}
	}
	
	
	
	public void SelectPetSlot(Pet csvPet){
		inspectPet = csvPet;
		
		// Only owned pets become the current pet; selecting an unowned pet leaves it as it was.
		if(csvPet != null && PlayerManager.GetInst().GetPetMap().ContainsKey(csvPet.GetId())){
			PlayerManager.GetInst().SetCurPet(csvPet);
		}
		
		// The large preview slot is drawn with no state and no select marker.
		selectedPetSlot.GetComponent<pet_petSlot>().RefreshScene(csvPet, pet_petSlot.State.None, false);
		
		PetOwn curPet = PlayerManager.GetInst().GetCurPet();
		RefreshPetInfo(csvPet);
		
		if(csvPet != null){
			if(imageBtn == 1 && curPet != null){
				// Cost is looked up from the current pet's level, which the step above has set to
				// the inspected pet when it is owned.
				int needGoldForUpgrade = ExpTable.GetInst().GetPetUpgradeGold(csvPet.GetId(),curPet.GetLevel());
				priceLabel.text = SubUtil.GetCommaNum(needGoldForUpgrade);
				needResource = needGoldForUpgrade;
			}else if(imageBtn == 2){
				int needPrice = 0;
				if(csvPet.GetLimitLevel() > PlayerManager.GetInst().GetLevel()){
					needPrice = csvPet.GetGemPrice();
				}else{
					needPrice = csvPet.GetGoldPrice();
				}
				priceLabel.text = SubUtil.GetCommaNum(needPrice);
				needResource = needPrice;
			}
		}
		// The grid is rebuilt on every selection so each slot's state and select marker follow the
		// new selection.
		RefreshPetList();
	}
	
	void RefreshSlotInfo(GameObject petSlot,Pet csvPet){
		// Priority: the equipped pet first, then any other owned pet, then gem or gold buy by
		// limit level.
		pet_petSlot.State state = pet_petSlot.State.GoldBuy;
		PetOwn curPet = PlayerManager.GetInst().GetCurPet();
		if(curPet != null && curPet.GetPet() == csvPet){
			state = pet_petSlot.State.Equiped;
		}else if(PlayerManager.GetInst().GetPetMap().ContainsKey(csvPet.GetId())){
			state = pet_petSlot.State.Having;
		}else if(csvPet.GetLimitLevel() > PlayerManager.GetInst().GetLevel()){
			state = pet_petSlot.State.GemBuy;
		}else{
			state = pet_petSlot.State.GoldBuy;
		}
		petSlot.GetComponent<pet_petSlot>().RefreshScene(csvPet,state,(inspectPet == csvPet));
	}
	
	void RefreshPetList(){
		
		int childCnt = petGrid.transform.childCount;
		// DestroyImmediate removes each child at once, so index 0 is always the next remaining
		// child.
		for(int i = 0; i < childCnt; i++){
			//ⓘ DestroyImmediate 또는 DestroyObject 을 사용합니다
			Transform child = petGrid.transform.GetChild(0);
			DestroyImmediate(child.gameObject);
		}
		
		// One slot per catalogue pet, owned or not.
		foreach(KeyValuePair<int,Pet> pair in PetManager.GetInst().GetPetMap()){
			Pet item = pair.Value;
			GameObject shopSlot = NGUITools.AddChild(petGrid.gameObject, slotPref);
			RefreshSlotInfo(shopSlot,item);
		}
		
		petGrid.Reposition();
	}
}
