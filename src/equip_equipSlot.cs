/*
 * Drives one equipment slot button. RefreshScene shows the item equipped at this slot's index,
 * together with a lock overlay for slots beyond the current character's maximum. RefreshItemScene
 * shows any given item with a status overlay chosen by State. Clicks hand the stored item to the
 * scene's equip_sceneMaker. Fixed child positions are used throughout: 0 is the level label, 1 is
 * the equipped mark, 2 is the status overlay, 3 is the lock and 4 is the item image.
 */
using System.Net.Json;
using Soomla.Store;
using UnityEngine;

public class equip_equipSlot : MonoBehaviour
{
	private EquipmentOwn theEquipItem;
	
	public equip_sceneMaker sceneMaker;
	
	private bool waitRelease;
	
	public int index;
	
	public enum State
	{
		None,
		Equiped,
		UpgradeTarget,
		Material,
		Selected
	}
	
	void Start ()
	{
		sceneMaker = GameObject.Find("/SceneMaker").GetComponent<equip_sceneMaker>();
	}
	
	void Update ()
	{
	}
	
	/// <summary>
	/// Forwards a click only when a scene maker was found, waitRelease is false and the slot holds
	/// an item.
	/// </summary>
	void OnClick()
	{
		SoundManager.GetSingleton ().PlayShot ("snd_button_beep");
		if(sceneMaker != null && waitRelease == false && theEquipItem != null)
			sceneMaker.OnEquipSlotClick(theEquipItem);
	}
	
	public void RefreshScene()
	{
		waitRelease = true;
		
		EquipmentOwn equipItem = PlayerManager.GetInst().GetEquiped(index);
		if(equipItem != null)
		{
			theEquipItem = equipItem;
			
			GetComponent<UISprite>().spriteName = "equipment_grade_"+equipItem.GetEquip().GetClass();

			transform.GetChild(0).gameObject.SetActive(true);
			// The label shows the level minus one: level 3 gives "+2", and level 1 shows nothing.
			if(equipItem.GetLevel() > 1)
				transform.GetChild(0).GetComponent<UILabel>().text = "+"+(equipItem.GetLevel()-1).ToString();
			else
				transform.GetChild(0).GetComponent<UILabel>().text = string.Empty;

			transform.GetChild(4).gameObject.SetActive(true);
			transform.GetChild(4).GetComponent<UISprite>().spriteName = "equipment_item_"+equipItem.GetEquip().GetImgId();
			transform.GetChild(4).GetComponent<UISprite>().MakePixelPerfect();
		}
		else
		{
			GetComponent<UISprite>().spriteName = "equipment_slot_empty";
			transform.GetChild(0).gameObject.SetActive(false);
			transform.GetChild(4).gameObject.SetActive(false);
		}
		
		// UIButton switches back to normalSprite on hover or press changes, so it is set to the
		// grade sprite just chosen.
		GetComponent<UIButton>().normalSprite = GetComponent<UISprite>().spriteName;
		
		int maxSlot = PlayerManager.GetInst().GetCurCharacter().GetChar().GetMaxSlot();
		// Slots at or past the character's maximum are covered by the lock, whose label names the
		// grade for that index: 0 is B, 1 is A, 2 is A+ and 3 is S. Any other index gets an empty
		// grade.
		if(index < maxSlot)
		{
			transform.GetChild(3).gameObject.SetActive(false);
		}
		else
		{
			transform.GetChild(3).gameObject.SetActive(true);
			
			transform.GetChild(3).GetComponent<UISprite>().spriteName = "equipment_slot1_locked";
			
			string grade = string.Empty;
			if(index == 0)
				grade = "B";
			else if(index == 1)
				grade = "A";
			else if(index == 2)
				grade = "A+";
			else if(index == 3)
				grade = "S";
			
			transform.GetChild(3).GetChild(0).GetComponent<UILabel>().text = grade + "등급\n이상 오픈";
		}
	}
	
	public void RefreshItemScene(EquipmentOwn item, State state)
	{
		theEquipItem = item;
		
		// Both markers are hidden first; at most one is turned back on by the state checks below.
		transform.GetChild(1).gameObject.SetActive(false);
		transform.GetChild(2).gameObject.SetActive(false);
		
		if(item == null)
		{
			GetComponent<UISprite>().spriteName = "equipment_slot_empty";
			transform.GetChild(0).gameObject.SetActive(false);
			transform.GetChild(1).gameObject.SetActive(false);
			transform.GetChild(2).gameObject.SetActive(false);
			transform.GetChild(4).gameObject.SetActive(false);
			transform.GetChild(5).gameObject.SetActive(false);
			transform.GetChild(7).gameObject.SetActive(false);
		}
		else
		{
			GetComponent<UISprite>().spriteName = "equipment_grade_"+item.GetEquip().GetClass();
			
			transform.GetChild(0).gameObject.SetActive(true);
			if(item.GetLevel() > 1)
				transform.GetChild(0).GetComponent<UILabel>().text = "+"+(item.GetLevel()-1).ToString();
			else
				transform.GetChild(0).GetComponent<UILabel>().text = string.Empty;

			transform.GetChild(4).gameObject.SetActive(true);
			transform.GetChild(4).GetComponent<UISprite>().spriteName = "equipment_item_"+item.GetEquip().GetImgId();
			transform.GetChild(4).GetComponent<UISprite>().MakePixelPerfect();
			
			bool isNewBadge = item.IsNewBadge();
			transform.FindChild("newBadge").gameObject.SetActive(isNewBadge);
		}
		
		GetComponent<UIButton>().normalSprite = GetComponent<UISprite>().spriteName;
		
		if(state == State.Equiped)
		{
			transform.GetChild(1).gameObject.SetActive(true);
		}
		else if(state == State.UpgradeTarget)
		{
			// The upgrade-target marker is skipped when this slot is the scene maker's
			// m_EquipUpBefDialog object; the material marker is likewise skipped for
			// m_EquipUpAftDialog.
			if(sceneMaker.m_EquipUpBefDialog != gameObject)
			{
				transform.GetChild(2).gameObject.SetActive(true);
				transform.GetChild(2).GetComponent<UISprite>().spriteName = "equipment_lvupbox_status_baseitem";
			}
		}
		else if(state == State.Material)
		{
			if(sceneMaker.m_EquipUpAftDialog != gameObject)
			{
				transform.GetChild(2).gameObject.SetActive(true);
				transform.GetChild(2).GetComponent<UISprite>().spriteName = "equipment_lvupbox_status_materialitem";
			}
		}
		else if(state == State.Selected)
		{
			transform.GetChild(2).gameObject.SetActive(true);
			transform.GetChild(2).GetComponent<UISprite>().spriteName = "equipment_status_selected";
		}
	}
}
