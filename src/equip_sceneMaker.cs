/*
 * Runs the equipment screen. It lists owned items in a grid, lets the player mount them into the
 * equipped slots, mark several for sale, and upgrade one item by consuming another. Mount changes
 * go to PlayerManager at once, but reach the server only when leaving the scene or opening the
 * upgrade panel; m_beforeMountData holds the last confirmed mounts so a change can be detected.
 * Sell, mount and upgrade each post JSON through a coroutine while m_EquipUpResultPanel is shown.
 * A successful upgrade response then runs a chain of tween callbacks that ends in the OK panel.
 * InitScene, called from Start, must run before any click handler, because it creates the lists
 * they use.
 */
using System.Collections;
using System.Collections.Generic;
using System.Net.Json;
using UnityEngine;

public class equip_sceneMaker : MonoBehaviour
{
	public	UIGrid							m_equipSlotGrid;
	public	GameObject						m_equipSlotPrefab;
	/// <summary>
	/// Mounted-slot objects. InitScene gives each equip_equipSlot its array index, which is the
	/// slot number passed to PlayerManager.GetEquiped and SetupEquipment.
	/// </summary>
	public	GameObject[]					m_equippedSlotObj;
	public	UILabel							m_equipCntLabel;

	public	GameObject						m_EquipSetupDialog;	// 장비 착용 다이얼로그.
	/// <summary>
	/// While this second dialog is active, clicking a mounted slot mounts m_selectedEquip there,
	/// and the sell and upgrade buttons do nothing.
	/// </summary>
	public	GameObject						m_EquipSetupDialog2;	// 장비 착용 다이얼로그.
	public	GameObject						m_EquipSellDialog;	// 장비 판매 다이얼로그
	public	GameObject						m_EquipUpDialog;	// 장비 강화 다이얼로그

	public	GameObject						m_EquipUpOKDialog;	// 장비 강화 성공 / 실패
	public	GameObject						m_EquipUpResultPanel;	// 장비 강화 성공 / 실패

	/// <summary>
	/// Set only in OnEquipSlotClick's setup branch; OnEquipSetupBtnClick and OnEquipedSlotClick
	/// read it.
	/// </summary>
	EquipmentOwn							m_selectedEquip;	// 장비교체 다이얼로그에 띄워진 장비.

	/// <summary>
	/// A material is accepted only after a target is chosen and only if it is not equipped;
	/// OnUpgradeBtnClick clears both of these fields.
	/// </summary>
	EquipmentOwn							m_upgradeLFEquip;	// 강화 재료 장비.
	EquipmentOwn							m_upgradePreEquip;	// 강화되기 전 장비.

	public	GameObject						m_EquipUpBefDialog;	// 강화 이전 다이얼로그.
	public	GameObject						m_EquipUpAftDialog;	// 강화 이후 다이얼로그.

	/// <summary>
	/// Set by OnBack so that MountComplete loads the previous scene instead of only hiding the
	/// panel; a failed mount request clears it again.
	/// </summary>
	bool isBack = false;
	/// <summary>
	/// The server's upgrade outcome, kept from the response until ShowUpgradeEffect_FadeOutEnd
	/// builds the OK panel.
	/// </summary>
	bool isSuccess = false;
	/// <summary>
	/// Sum of the grade-table sell price of every item in m_sellEquipList; it is sent to the server
	/// and shown in the sale message.
	/// </summary>
	int sellGold;
	/// <summary>
	/// Upgrade price of the current target, or 0; OnClickEquipUpgrade checks it against the
	/// player's gold.
	/// </summary>
	int upgradeGold;
	public UILabel m_sellGoldLabel;
	public UILabel m_equipupGoldLabel;	// 강화시 강화비용.
	public UILabel m_equipupRateLabel; // 강화 성공확률

	public UISprite m_charStatusBar;
	public UIScrollView m_equipScrollView;

	/// <summary>
	/// Items marked for sale; equipped items are never added, since OnEquipSlotClick returns before
	/// toggling them.
	/// </summary>
	List<EquipmentOwn> m_sellEquipList;
	/// <summary>
	/// Slot index to the item the server last confirmed for that slot, with null for an empty slot;
	/// compared by reference in IsChangedMount.
	/// </summary>
	Dictionary<int, EquipmentOwn> m_beforeMountData;

    #region Start Method
    /// <summary>
    /// Both collections are created and the mount snapshot is taken here, before any click can
    /// change mounts. The scene is then pushed as a step so that GoToBack can later pop the scene
    /// to return to.
    /// </summary>
    void InitScene()
    {
		m_sellEquipList = new List<EquipmentOwn>();
		m_beforeMountData = new Dictionary<int, EquipmentOwn>();

		for (int i = 0; i < m_equippedSlotObj.Length; ++i) {
			m_beforeMountData.Add (i, PlayerManager.GetInst ().GetEquiped (i));
			m_equippedSlotObj [i].GetComponent<equip_equipSlot> ().index = i;
		}
		RefreshEquipSlotList ();
		CharacterOwn ch = PlayerManager.GetInst ().GetCurCharacter ();
		int curClass = ch.GetChar ().GetClass ();
		// The class number picks the status-bar sprite, e.g. class 3 gives
		// "equipment_charstatus3".
		m_charStatusBar.spriteName = "equipment_charstatus" + curClass;
		m_charStatusBar.transform.GetChild (0).GetComponent<UILabel> ().text = SubUtil.Num2Grade(curClass) + " 등급";

		PlayerManager.GetInst().RefreshStatusBar();

		PlayerManager.GetInst ().PushSceneStep ("Equip");
}
    #endregion
    #region Update Method
    /// <summary>
    /// Escape is also the Android back key in Unity. It acts only while BackBtn's collider is
    /// enabled; OnBack disables that collider, so repeated presses during a pending mount request
    /// do nothing.
    /// </summary>
    private void CheckBackEvent()
    {
		if (Input.GetKeyDown (KeyCode.Escape) ) {
			if (GameObject.Find("BackBtn").GetComponent<BoxCollider>().enabled){
				OnBack ();
			}
		}
	}
    #endregion
    #region other Method

	/// <summary>
	/// Compares each slot's current item to the snapshot by reference and stops at the first
	/// difference. For example, a slot that held item A and is now empty returns true.
	/// </summary>
	public bool IsChangedMount() {
		bool rtVal = false;

		for (int i = 0; i < m_equippedSlotObj.Length; ++i) {
			if (m_beforeMountData [i] != PlayerManager.GetInst ().GetEquiped (i)) {
				rtVal = true;
				break;
			}
		}

		return rtVal;
	}

    /// <summary>
    /// With changed mounts the scene is left only after the server confirms, via MountComplete;
    /// otherwise it fades out at once. The new-badge loop runs right away in both cases, before any
    /// response arrives.
    /// </summary>
    public void OnBack()
    {
		GameObject.Find ("BackBtn").GetComponent<BoxCollider> ().enabled = false;
		isBack = true;

		if (IsChangedMount ()) {
			m_EquipUpResultPanel.SetActive (true);
			StartCoroutine (RequestWebEquipMount ());
		} else {
			GoToBack ();
		}

		for (int i = 0; i < PlayerManager.GetInst ().GetEquipList ().Count; ++i) {
			EquipmentOwn equipment = PlayerManager.GetInst ().GetEquipList () [i];

			if(equipment.IsNewBadge() == true)
				equipment.SetNewBadge (false);
		}
	}

	void GoToBack() {
		// Loads the scene name PopSceneStep returns, with a 0.3 s black fade out and in.
		AutoFade.LoadLevel (PlayerManager.GetInst ().PopSceneStep(), 0.3f, 0.3f, Color.black);
	}

	/// <summary>
	/// Chooses a slot's display state by precedence. Equipped is the base; upgrade target overrides
	/// it, then material, then sale selection. So an equipped item chosen as upgrade target shows
	/// UpgradeTarget.
	/// </summary>
	void RefreshSlotInfo(GameObject slotGo, EquipmentOwn equipObj) {
		equip_equipSlot.State slotState = equip_equipSlot.State.None;

		if (PlayerManager.GetInst ().GetEquipedMap ().ContainsValue (equipObj)) {
			slotState = equip_equipSlot.State.Equiped;
		}

		
		if (m_upgradePreEquip == equipObj) {
			slotState = equip_equipSlot.State.UpgradeTarget;

			// Child 5 is switched on only when the slot being drawn is the upgrade dialog's own
			// slot, not a grid entry showing the same item.
			if (m_EquipUpBefDialog == slotGo) {
				m_EquipUpBefDialog.transform.GetChild (5).gameObject.SetActive (true);	// 강화 타겟 버튼 change.
			}
		}
		else if (m_upgradeLFEquip == equipObj) {
			slotState = equip_equipSlot.State.Material;
			if (m_EquipUpAftDialog == slotGo ) {
				m_EquipUpAftDialog.transform.GetChild (5).gameObject.SetActive (true);	// 재료 버튼 change.
			}
		}
		else if(m_sellEquipList.Contains(equipObj)){
			slotState = equip_equipSlot.State.Selected;
		}	

		slotGo.GetComponent<equip_equipSlot> ().RefreshItemScene (equipObj, slotState);
	}
    #endregion
    #region UI Event
    /// <summary>
    /// The mode follows whichever dialog is active: sell if the sell dialog is open, item details
    /// if neither sell nor upgrade is open, otherwise upgrade selection.
    /// </summary>
    public void OnEquipSlotClick(EquipmentOwn equipOwn)
    {
		if (m_EquipSellDialog.active) {
			if (PlayerManager.GetInst ().GetEquipedMap ().ContainsValue (equipOwn))
				return;

			// A click toggles the item. The total is then rebuilt from the whole list, so a
			// removal lowers it correctly.
			if (!m_sellEquipList.Contains (equipOwn)) {
				m_sellEquipList.Add (equipOwn);
			} else {
				m_sellEquipList.Remove (equipOwn);
			}

			int price = 0;
			foreach (EquipmentOwn eo in m_sellEquipList) {
				// The sell price comes from the grade data found by the item's class.
				price += EquipManager.GetInst ().GetEquipGradeData (eo.GetEquip ().GetClass ()).sellGold;
			}

			sellGold = price;

			m_sellGoldLabel.text = SubUtil.GetCommaNum(price);
			RefreshEquipSlotList ();
		} else if (!m_EquipUpDialog.active) {
			m_EquipSetupDialog.SetActive (true);

			m_selectedEquip = equipOwn;
			RefreshEquipDialog (m_EquipSetupDialog.transform.GetChild (1).gameObject, equipOwn);
		} else {
			// The first click chooses the target, which may be equipped. Clicking the target again
			// resets both choices through OnUpgradeBtnClick.
			if (m_upgradePreEquip == null) {
				m_upgradePreEquip = equipOwn;
				RefreshSlotInfo (m_EquipUpBefDialog, equipOwn);
			} else {
				if (m_upgradePreEquip == equipOwn) {
					// 확인 버튼 클릭한 것과 동일.
					OnUpgradeBtnClick ();
				} else {
					// Clicking the current material clears it. Any other item becomes the material
					// only if none is chosen yet and it is not equipped; otherwise the click is
					// ignored.
					if (m_upgradeLFEquip == equipOwn) {
						// 재료로 선택 했던 것 비우기.
						m_upgradeLFEquip = null;
						m_EquipUpAftDialog.GetComponent<equip_equipSlot> ().RefreshItemScene (null, equip_equipSlot.State.None);
					} else {
						if (m_upgradeLFEquip == null && (!PlayerManager.GetInst ().GetEquipedMap ().ContainsValue (equipOwn))) {
							m_upgradeLFEquip = equipOwn;
							RefreshSlotInfo (m_EquipUpAftDialog, equipOwn);
						}
					}
				}
			}

			if (m_upgradePreEquip != null && m_upgradeLFEquip != null) {
				// The class gap is clamped at 0, so a stronger material uses the gap-0 rate.
				// Example: target class 3 with material class 1 reads
				// "EQUIP_GRADE_GAP2_UPGRADE_RATE".
				int gradeDiff = m_upgradePreEquip.GetEquip ().GetClass () - m_upgradeLFEquip.GetEquip ().GetClass ();
				gradeDiff = Mathf.Max (0, gradeDiff);
				string strKey = "EQUIP_GRADE_GAP" + gradeDiff + "_UPGRADE_RATE";
				int successRate = ConstManager.GetInst ().GetConstValue (strKey);
				
				m_equipupRateLabel.text = (successRate).ToString() + "%";
			} else {
				m_equipupRateLabel.text = "0%";
			}

			// The cost depends on the target alone and is 0 while no target is chosen.
			int price = 0;
			if (m_upgradePreEquip != null) {
				price = m_upgradePreEquip.GetUpgradePrice ();
			}

			upgradeGold = price;

			m_equipupGoldLabel.text = SubUtil.GetCommaNum(price);
			RefreshEquipSlotList ();
		}
    }

    public void OnEquipSellLastBtnClick()
    {
		// With nothing marked, no request is sent.
		if (m_sellEquipList.Count <= 0)
			return;

		m_EquipUpResultPanel.SetActive (true);
		StartCoroutine (RequestWebEquipSell ());
    }

    public void OnEquipSellBtnClick()
    {
		if (m_EquipSetupDialog2.activeSelf)
			return;
		
		m_EquipSellDialog.SetActive(true);
	}

	/// <summary>
	/// Drops every sale mark and resets the total and its label, then redraws so the selected
	/// states disappear.
	/// </summary>
	public void OnEquipSellCancelClick() {
		m_sellEquipList.Clear ();
		sellGold = 0;
		m_sellGoldLabel.text = "0";
		m_EquipSellDialog.SetActive (false);
		RefreshEquipSlotList ();
	}

    /// <summary>
    /// An equipped item is unmounted only locally; the server learns of it on leaving or on opening
    /// the upgrade panel. An unmounted item opens the second dialog to choose a slot.
    /// </summary>
    public void OnEquipSetupBtnClick()
    {
		EquipmentOwn eo = m_selectedEquip;

		m_EquipSetupDialog.SetActive(false);
		if (PlayerManager.GetInst().GetEquipedMap().ContainsValue(eo))
		{
			PlayerManager.GetInst().RemoveEquiped(eo);
		}
		else
		{
			m_EquipSetupDialog2.SetActive(true);
			RefreshEquipDialog(m_EquipSetupDialog2.transform.GetChild(1).gameObject, eo);
		}
		
		RefreshEquipSlotList();
	}

	/// <summary>
	/// Fills a detail dialog by child order: 1 name, 2 equip button, 3 item slot, 4 description, 5
	/// skill text. The button is updated only while the first setup dialog is active.
	/// </summary>
	void RefreshEquipDialog(GameObject dialogGo, EquipmentOwn equipObj)
	{
		// 장비 이름.
		dialogGo.transform.GetChild(1).GetComponent<UILabel>().text = equipObj.GetEquip().GetName();

		if (m_EquipSetupDialog.active) {
			// 버튼 설정.			
			if (PlayerManager.GetInst().GetEquipedMap().ContainsValue(equipObj))
			{
				// 장착해제
				dialogGo.transform.GetChild (2).GetChild (0).GetComponent<UISprite> ().spriteName = "equipment_dialogbox_unequip_btn";
				dialogGo.transform.GetChild (2).GetComponent<UIButton> ().normalSprite = "equipment_dialogbox_unequip_btn";
				dialogGo.transform.GetChild (2).GetChild (1).GetComponent<UILabel> ().text = "장착해제";
			}
			else
			{
				// 장착하기
				dialogGo.transform.GetChild (2).GetChild (0).GetComponent<UISprite> ().spriteName = "equipment_dialogbox_equip_btn";
				dialogGo.transform.GetChild (2).GetComponent<UIButton> ().normalSprite = "equipment_dialogbox_equip_btn";
				dialogGo.transform.GetChild (2).GetChild (1).GetComponent<UILabel> ().text = "장착하기";
			}
		}	

		// 장비 설명
		dialogGo.transform.GetChild(4).GetComponent<UILabel>().text = equipObj.GetEquip().GetExplain();

		// 1 차 특성 보너스.
		string equipSkillStringView = equipObj.GetEquip ().GetSkillView ();


		// "%Np" must be replaced before "%N", since "%N" is its prefix and would otherwise leave a
		// stray "p". Example: a value of 0.15 turns "%1p" into "15" and "%1" into "0.15".
		for (int i = 1; i <= equipObj.GetFirstSkillValueCount (); ++i) {
			equipSkillStringView = equipSkillStringView.Replace ("%" + i + "p", (equipObj.GetFirstSkillValue (i - 1) * 100).ToString ());
			equipSkillStringView = equipSkillStringView.Replace ("%" + i, equipObj.GetFirstSkillValue(i-1).ToString());
		}
		dialogGo.transform.GetChild(5).GetComponent<UILabel>().text = equipSkillStringView;


		RefreshSlotInfo (dialogGo.transform.GetChild (3).gameObject, equipObj);
	}
	/// <summary>
	/// Needs both a target and a material, enough gold, and a target below its max level. At max
	/// level nothing happens and no message is shown.
	/// </summary>
	public void OnClickEquipUpgrade() {
		if (m_upgradePreEquip != null && m_upgradeLFEquip != null) {
			if (PlayerManager.GetInst ().isCheckGold (upgradeGold)) {
				if (m_upgradePreEquip.GetLevel () < m_upgradePreEquip.GetEquip ().GetMaxLevel ()) {
					m_EquipUpResultPanel.SetActive (true);

					StartCoroutine (RequestWebEquipUpgrade ());
				}

			} else {
				OpenOkPanel (null, false, 0, "골드가 부족합니다.");
			}
		}


	}
    #endregion
    #region Net Method
    /// <summary>
    /// Sends the full current mount layout as {"slot":{"index":id,...}}, leaving out empty slots.
    /// </summary>
    IEnumerator RequestWebEquipMount()
    {
		JsonObjectCollection jsonPack = new JsonObjectCollection();

		JsonObjectCollection slotCollection = new JsonObjectCollection("slot");

		for (int i = 0; i < m_equippedSlotObj.Length; ++i) {
			EquipmentOwn eo = PlayerManager.GetInst ().GetEquiped (i);
			if (eo != null) {
				slotCollection.Add (new JsonStringValue (i.ToString(), eo.GetId()));
			}
		}

		jsonPack.Add (slotCollection);

		string address = "equip/mount";

		WWW w = WServer.GetInst().RequestT (address, jsonPack.ToString());

		// Suspends the coroutine until the WWW request finishes.
		yield return w;

		// On network or parse failure the blocking panel is hidden, back works again and the local
		// mounts stay as they are, so IsChangedMount still reports the change.
		if (w.error != null)
		{
			GameObject.Find ("BackBtn").GetComponent<BoxCollider> ().enabled = true;
			isBack = false;
			m_EquipUpResultPanel.SetActive(false);
			OpenOkPanel (null, false, 0, w.error);
			PlayerManager.GetInst().WebRequestNetError(w, address);
		}
		else
		{
			// The new mounts are accepted only if PlayerManager can parse the response.
			bool success = PlayerManager.GetInst().ParseEquipMountData(w.text);
			if (success)
			{
				MountComplete();
			}
			else
			{				
				print("EquipMountFail");
				GameObject.Find ("BackBtn").GetComponent<BoxCollider> ().enabled = true;
				isBack = false;
				m_EquipUpResultPanel.SetActive(false);
				OpenOkPanel (null, false, 0, "장비 장착에 실패했습니다.");
				PlayerManager.GetInst().WebRequestError(w, address);
			}
		}
	}

	/// <summary>
	/// Refreshing the snapshot makes IsChangedMount false until the next local change.
	/// </summary>
	void MountComplete() {
		for (int i = 0; i < m_equippedSlotObj.Length; ++i) {
			m_beforeMountData [i] = PlayerManager.GetInst ().GetEquiped (i);
		}

		if (isBack) {
			GoToBack ();
		} else {
			m_EquipUpResultPanel.SetActive (false);
		}
	}

	/// <summary>
	/// Posts the precomputed total and an "ids" array of the marked items. The array is left out
	/// when empty, which OnEquipSellLastBtnClick already prevents.
	/// </summary>
	IEnumerator RequestWebEquipSell() {
		JsonObjectCollection jsonPack = new JsonObjectCollection();

		jsonPack.Add (new JsonNumericValue ("sellGold", sellGold));

		JsonArrayCollection ids = new JsonArrayCollection ("ids");

		foreach (EquipmentOwn eo in m_sellEquipList) {
			JsonStringValue id = new JsonStringValue ();
			id.Value = eo.GetId ();
			ids.Add (id);
		}
		
		if (ids.Count > 0)
			jsonPack.Add (ids);

		string address = "equip/sell";

		WWW w = WServer.GetInst().RequestT (address, jsonPack.ToString());

		yield return w;

		if (w.error != null)
		{
			m_EquipUpResultPanel.SetActive(false);
			OpenOkPanel (null, false, 0, w.error);
			PlayerManager.GetInst().WebRequestNetError(w, address);
		}
		else
		{
			bool success = PlayerManager.GetInst().ParseEquipSellData(w.text);

			if (success) {

				SoundManager.GetSingleton().PlayShot("snd_sell");
				m_EquipSellDialog.SetActive (false);
				m_EquipUpResultPanel.SetActive (false);

				// The field is passed before it is reset below, so the message shows the amount
				// just earned.
				OpenOkPanel(null, false, sellGold, string.Empty);
				m_sellEquipList.Clear ();
				sellGold = 0;
				m_sellGoldLabel.text = "0";
				RefreshEquipSlotList ();

				// The grid has just shrunk, so the scroll view is moved back to its start.
				m_equipScrollView.ResetPosition ();
			}
			else
			{
				print("EquipSellFail");
				m_EquipUpResultPanel.SetActive(false);
				OpenOkPanel (null, false, 0, "장비 판매에 실패했습니다.");
				PlayerManager.GetInst().WebRequestError(w, address);
			}
		}
	}

	IEnumerator RequestWebEquipUpgrade() {
		JsonObjectCollection jsonPack = new JsonObjectCollection();

		jsonPack.Add (new JsonStringValue ("equipId", m_upgradePreEquip.GetId ()));
		jsonPack.Add (new JsonStringValue ("materialEquipId", m_upgradeLFEquip.GetId ()));

		print (jsonPack.ToString ());

		string address = "equip/upgrade";

		WWW w = WServer.GetInst().RequestT (address, jsonPack.ToString());

		yield return w;

		// A parsed response only means the request was understood; this out value says whether the
		// upgrade itself succeeded.
		bool upgradeSuccess = false;

		if (w.error != null)
		{
			m_EquipUpResultPanel.SetActive(false);
			OpenOkPanel (null, false, 0, w.error);
			PlayerManager.GetInst().WebRequestNetError(w, address);
		}
		else
		{
			bool success = PlayerManager.GetInst().ParseEquipUpData(w.text, out upgradeSuccess);

			if (success) {
				SoundManager.GetSingleton().PlayShot("snd_item_up");
				isSuccess = upgradeSuccess;
				// The result panel stays active through the whole animation chain and is hidden in
				// ShowUpgradeEffect_FadeOutEnd.
				ShowUpgradeEffect ();
			}
			else
			{
				print("EquipUpFail");
				m_EquipUpResultPanel.SetActive(false);
				OpenOkPanel (null, false, 0, "장비 강화에 실패했습니다.");
				PlayerManager.GetInst().WebRequestError(w, address);
			}
		}
	}

	/// <summary>
	/// The chain runs in four steps: a light fade on child 6 of both slots, then LightEnd slides
	/// them, then MoveEnd adds a particle and fades the target, then FadeOutEnd resets everything.
	/// Only the target's tweens carry the callbacks; the material's tweens run alongside them.
	/// </summary>
	void ShowUpgradeEffect()
	{
		// equip icon.
		m_EquipUpResultPanel.transform.GetChild (0).gameObject.SetActive (false);
		// Hides the panel's first child and makes its second sprite fully transparent; FadeOutEnd
		// restores both.
		m_EquipUpResultPanel.transform.GetChild (1).GetComponent<UISprite> ().color = new Color (0, 0, 0, 0);			

		m_EquipUpBefDialog.SetActive (true);
		m_EquipUpBefDialog.transform.GetChild (6).gameObject.SetActive (true);
		m_EquipUpBefDialog.transform.GetChild (6).GetComponent<TweenAlpha> ().SetOnFinished (ShowUpgradeEffect_LightEnd);
		m_EquipUpBefDialog.transform.GetChild (6).GetComponent<TweenAlpha> ().PlayForward ();

		m_EquipUpAftDialog.transform.GetChild (6).gameObject.SetActive (true);
		m_EquipUpAftDialog.transform.GetChild (6).GetComponent<TweenAlpha> ().PlayForward ();

    }

	public void ShowUpgradeEffect_LightEnd() {
		// 우측으로 슬라이드 효과.
		m_EquipUpBefDialog.GetComponent<TweenPosition> ().gameObject.SetActive (true);
		m_EquipUpBefDialog.GetComponent<TweenPosition> ().SetOnFinished (ShowUpgradeEffect_MoveEnd);
		m_EquipUpBefDialog.GetComponent<TweenPosition> ().PlayForward ();

		m_EquipUpAftDialog.GetComponent<TweenPosition> ().gameObject.SetActive (true);
		m_EquipUpAftDialog.GetComponent<TweenPosition> ().PlayForward ();
	}

	public void ShowUpgradeEffect_MoveEnd() {
		// 꽝 나타남!
		GameObject lightObj = Instantiate (EffectManager.GetInst ().GetParticleObj ("eft_equipLight")) as GameObject;
		lightObj.transform.parent = (m_EquipUpBefDialog.transform);
		lightObj.transform.localPosition = Vector3.zero;

		m_EquipUpBefDialog.GetComponent<TweenAlpha> ().gameObject.SetActive (true);
		m_EquipUpBefDialog.GetComponent<TweenAlpha> ().SetOnFinished (ShowUpgradeEffect_FadeOutEnd);
		m_EquipUpBefDialog.GetComponent<TweenAlpha> ().PlayForward ();

		// 마지막 장비 사라짐.
		m_EquipUpAftDialog.SetActive (false);
	}

	/// <summary>
	/// Every tween is rewound and the child-6 overlays are hidden so the next upgrade can play
	/// again. Then the result panel's children are restored.
	/// </summary>
	public void ShowUpgradeEffect_FadeOutEnd() {

		m_EquipUpBefDialog.GetComponent<TweenPosition> ().ResetToBeginning ();
		m_EquipUpBefDialog.GetComponent<TweenAlpha> ().ResetToBeginning ();

		m_EquipUpAftDialog.SetActive(true);
		m_EquipUpAftDialog.GetComponent<TweenPosition> ().enabled = false;
		m_EquipUpAftDialog.GetComponent<TweenPosition> ().ResetToBeginning ();

		m_EquipUpBefDialog.transform.GetChild (6).gameObject.SetActive (false);	// 강화 타겟 버튼 change.
		m_EquipUpBefDialog.transform.GetChild (6).GetComponent<TweenAlpha> ().ResetToBeginning ();

		m_EquipUpAftDialog.transform.GetChild (6).gameObject.SetActive (false);	// 재료 버튼 change.
		m_EquipUpAftDialog.transform.GetChild (6).GetComponent<TweenAlpha> ().ResetToBeginning ();

		m_EquipUpResultPanel.SetActive (false);
		m_EquipUpResultPanel.transform.GetChild (0).gameObject.SetActive (true);
		m_EquipUpResultPanel.transform.GetChild (1).GetComponent<UISprite> ().color = Color.white;

		// OK 다이얼로그 출력.
		OpenOkPanel (m_upgradePreEquip, isSuccess, 0, string.Empty);

		OnCloseUpgradePanel ();
	}

	/// <summary>
	/// Has three uses. A non-null item shows an upgrade result; otherwise a positive sellGold shows
	/// the sale message; otherwise the result text is shown, as error paths do. The sellGold
	/// parameter hides the field of the same name.
	/// </summary>
	public void OpenOkPanel(EquipmentOwn equipObj, bool upgradeSuccess, int sellGold, string result) {
		GameObject okPanelObj = m_EquipUpOKDialog;
		okPanelObj.SetActive (true);

		if (equipObj != null) {
			// 강화
			okPanelObj.transform.FindChild ("equipSlot").gameObject.SetActive (true);
			okPanelObj.transform.FindChild ("equipSlot").GetComponent<equip_equipSlot> ().RefreshItemScene (equipObj, equip_equipSlot.State.None);

			Transform upgradeResultTransform = okPanelObj.transform.FindChild ("upgradeResult");
			upgradeResultTransform.GetComponent<UILabel> ().applyGradient = true;

			string resultTxt;

			// 성공.
			if (upgradeSuccess) {
				upgradeResultTransform.GetComponent<UILabel> ().gradientTop = new Color (255/255.0f, 252/255.0f, 126/255.0f);
				upgradeResultTransform.GetComponent<UILabel> ().gradientBottom = new Color (251/255.0f, 153/255.0f, 30/255.0f);
				upgradeResultTransform.GetComponent<UILabel> ().gradientMiddle = new Color (142/255.0f, 93/255.0f, 20/255.0f);
			
				resultTxt = "강화 성공";

				// The level is lowered by one only to render the skill text from before the
				// upgrade, then raised back below; both calls must stay paired and in this order,
				// or the item keeps the wrong level.
				equipObj.SetLevel (equipObj.GetLevel () - 1);

				string beforeStr = equipObj.GetEquip ().GetSkillView ();

                for (int i = 1; i <= equipObj.GetFirstSkillValueCount(); ++i)
                {
					beforeStr = beforeStr.Replace ("%" + i + "p", (equipObj.GetFirstSkillValue (i - 1) * 100).ToString ());
					beforeStr = beforeStr.Replace ("%" + i, equipObj.GetFirstSkillValue(i-1).ToString());
				}

				equipObj.SetLevel (equipObj.GetLevel () + 1);

				string afterStr = equipObj.GetEquip().GetSkillView();

                for (int i = 1; i <= equipObj.GetFirstSkillValueCount(); ++i)
                {
					afterStr = afterStr.Replace ("%" + i + "p", (equipObj.GetFirstSkillValue (i - 1) * 100).ToString ());
					afterStr = afterStr.Replace ("%" + i, equipObj.GetFirstSkillValue(i-1).ToString());
                }

				upgradeResultTransform.GetChild (0).gameObject.SetActive (true);
				upgradeResultTransform.GetChild (0).GetChild (0).GetComponent<UILabel> ().text = beforeStr;
				upgradeResultTransform.GetChild (0).GetChild (1).GetComponent<UILabel> ().text = afterStr;

				// On success the slot moves left to make room for the before and after skill text;
				// on failure it stays centered.
				okPanelObj.transform.FindChild ("equipSlot").transform.localPosition = new Vector3 (-101.0f, 7.0f, 0.0f);
			}
			// 실패
			else {
				upgradeResultTransform.GetComponent<UILabel> ().gradientTop = new Color (232/255.0f, 232/255.0f, 232/255.0f);
				upgradeResultTransform.GetComponent<UILabel> ().gradientBottom = new Color (56/255.0f, 56/255.0f, 56/255.0f);
				upgradeResultTransform.GetComponent<UILabel> ().gradientMiddle = new Color (45/255.0f, 43/255.0f, 64/255.0f);
				resultTxt = "강화 실패";
				upgradeResultTransform.GetChild (0).gameObject.SetActive (false);

				okPanelObj.transform.FindChild ("equipSlot").transform.localPosition = new Vector3 (0.0f, 7.0f, 0.0f);
			}

			upgradeResultTransform.gameObject.SetActive (true);
			upgradeResultTransform.GetComponent<UILabel> ().text = resultTxt;
	
		} else if (sellGold > 0) {
			okPanelObj.transform.FindChild ("result").gameObject.SetActive (true);
			okPanelObj.transform.FindChild ("result").GetComponent<UILabel> ().text = "장비를 판매하여\n" + sellGold + " 골드를 얻었습니다!";
		} else {
			okPanelObj.transform.FindChild ("result").gameObject.SetActive (true);
			okPanelObj.transform.FindChild ("result").GetComponent<UILabel> ().text = result;
		}
	}
		

	/// <summary>
	/// Hides every part so the next OpenOkPanel shows only the part it turns on, and removes the
	/// gradient added for upgrade results.
	/// </summary>
	public void OnOkPanelOkBtnClick() {
		GameObject okPanelObj = m_EquipUpOKDialog;

		okPanelObj.transform.FindChild ("result").gameObject.SetActive (false);
		okPanelObj.transform.FindChild ("equipSlot").gameObject.SetActive (false);

		okPanelObj.transform.FindChild ("upgradeResult").gameObject.SetActive (false);
		okPanelObj.transform.FindChild ("upgradeResult").GetComponent<UILabel> ().applyGradient = false;
		
		okPanelObj.SetActive (false);
	}

	public void OnCloseEquipSetDialog1() {
		m_EquipSetupDialog.SetActive (false);
		m_EquipSetupDialog2.SetActive (false);
	}

	/// <summary>
	/// Reuses OnUpgradeBtnClick to clear the selections and send pending mounts, which reactivates
	/// the dialog, then closes it. If the second setup dialog is open, that call returns early and
	/// the selections stay.
	/// </summary>
	public void OnCloseUpgradePanel() {		
		OnUpgradeBtnClick ();

		upgradeGold = 0;
		m_EquipUpDialog.SetActive (false);
		RefreshEquipSlotList ();
	}

	/// <summary>
	/// Pending mount changes are sent as OnBack does. Because isBack stays false, MountComplete
	/// only hides the result panel.
	/// </summary>
	public void OnUpgradeBtnClick() {
		if (m_EquipSetupDialog2.activeSelf)
			return;

		if (IsChangedMount()) {
			m_EquipUpResultPanel.SetActive (true);
			StartCoroutine (RequestWebEquipMount ());
		} 

		m_EquipUpDialog.SetActive (true);
	
		m_upgradeLFEquip = null;
		m_upgradePreEquip = null;
		m_EquipUpAftDialog.GetComponent<equip_equipSlot> ().RefreshItemScene (null, equip_equipSlot.State.None);
		m_EquipUpBefDialog.GetComponent<equip_equipSlot> ().RefreshItemScene (null, equip_equipSlot.State.None);
	}

    /// <summary>
    /// Maps the slot object's name to a slot index; a name not in the map throws
    /// KeyNotFoundException. With the slot chooser open it mounts m_selectedEquip; otherwise a
    /// filled slot acts like clicking that item in the grid.
    /// </summary>
    public void OnEquipedSlotClick(GameObject observer)
    {
		Dictionary<string, int> strMap = new Dictionary<string, int>();
		strMap.Add("COpen", 0);
		strMap.Add("BOpen", 1);
		strMap.Add("AOpen", 2);
		strMap.Add("SOpen", 3);

		int index = strMap [observer.name];

		if (!m_EquipSetupDialog2.activeSelf)
		{
			// 장비 장착되어 있다면.
			if (PlayerManager.GetInst().GetEquipedMap().ContainsKey(index))
			{						
				OnEquipSlotClick (PlayerManager.GetInst().GetEquiped(index));
			}
		}
		else
		{
			PlayerManager.GetInst().SetupEquipment(index, m_selectedEquip);
			RefreshEquipSlotList();
			m_EquipSetupDialog2.SetActive(false);
		}
    }
    #endregion

    #region Method
    /// <summary>
    /// Rebuilds the whole grid. The child count is read once, and child 0 is destroyed each time,
    /// because DestroyImmediate shifts the remaining children down at once.
    /// </summary>
    void RefreshEquipSlotList()
	{
		// 장비 슬롯 리스트 갱신
		for (int i = 0; i < m_equippedSlotObj.Length; ++i)
		{
			m_equippedSlotObj[i].GetComponent<equip_equipSlot>().RefreshScene();
		}
		for (int i = 0, imax = m_equipSlotGrid.transform.childCount; i < imax; ++i)
		{
			Transform child = m_equipSlotGrid.transform.GetChild(0);
			DestroyImmediate(child.gameObject);
		}

		for (int i = 0; i < PlayerManager.GetInst().GetEquipList().Count; ++i)
		{
			EquipmentOwn equipObj = PlayerManager.GetInst().GetEquipList()[i];
			
				
			GameObject go = NGUITools.AddChild(m_equipSlotGrid.gameObject, m_equipSlotPrefab);
			// The back-reference lets each new slot reach this scene maker.
			go.GetComponent<equip_equipSlot>().sceneMaker = this;

			RefreshSlotInfo(go, equipObj);
		}

		// Shows owned count over the capacity, e.g. "12 / 50".
		m_equipCntLabel.text = PlayerManager.GetInst().GetEquipList().Count + " / " + PlayerManager.GetInst().GetEquipMaxCount();

		m_equipSlotGrid.Reposition ();
	}
    #endregion

    #region Start,Update
		/// <summary>
		/// Runs InitScene once when the scene starts.
		/// </summary>
		void Start() {
			InitScene ();
		}

		/// <summary>
		/// Checks the back key once per frame.
		/// </summary>
		void Update() {
			CheckBackEvent ();
		}
    #endregion
}
