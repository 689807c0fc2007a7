/*
 * Shows a popup that names and explains either an owned equipment or a ready item, sliding and
 * fading it in with TweenPosition and TweenAlpha. Play turns the object on, marks it busy through
 * m_bComplete and starts both tweens forward. OnFinished marks it done, hides and rewinds it, then
 * asks the scene maker to run its queue of pending explanations. The two Play overloads differ
 * only in which child, ItemBtn or equipSlot, is shown and how the title and explain labels are
 * filled.
 */
using UnityEngine;

public class game_equipExplain : MonoBehaviour 
{
	// =================================================================================
	// Unity Function Area
	// =================================================================================
	
	// Awake, not Start: a popup that starts inactive wakes inside Play's SetActive, before Play
	// marks it busy, so a deferred Start can't mark it done while it shows.
	private void Awake() 
	{
		Init();
	}
	
	private void Update() 
	{
	}

  private void Init()
	{
		// Starts as complete, so an idle popup does not read as busy before its first Play.
		m_bComplete = true;
	}
	
	//=========================================================================
	// 설정
	//=========================================================================
	public void OnFinished()
	{
		// Set before the queue runs, so if that call starts Play again, Play's false is not
		// overwritten afterwards.
		m_bComplete = true;

		//==========================
		gameObject.SetActive(false);
		// Rewinding to the start values and disabling the tweens leaves them ready for the next
		// Play, which re-enables them and plays forward from the beginning.
		GetComponent<TweenPosition>().ResetToBeginning();
		GetComponent<TweenAlpha>().ResetToBeginning();

		GetComponent<TweenPosition>().enabled = false;
		GetComponent<TweenAlpha>().enabled = false;

		//==========================
		m_SceneMaker.RunEquipExplainQueue();
	}
	
	public void Play(EquipmentOwn equipOwn)
	{
    //==========================
    gameObject.SetActive(true);
    m_bComplete = false;

    //==========================
    transform.FindChild("ItemBtn").gameObject.SetActive(false);
    transform.FindChild("equipSlot").gameObject.SetActive(true);

    transform.FindChild("equipSlot").GetComponent<equip_equipSlot>().RefreshItemScene(equipOwn, equip_equipSlot.State.None);

    transform.FindChild("title").GetComponent<UILabel>().text = equipOwn.GetEquip().GetName();
    // The explanation comes from the equipment's first skill, looked up in SkillManager by its
    // skill type cast to int.
    transform.FindChild("explain").GetComponent<UILabel>().text = SkillManager.GetInst().GetSkillData((int)equipOwn.GetEquip().GetFirstSkill().GetSkillType()).explain;

    //==========================
    GetComponent<TweenPosition>().enabled = true;
    GetComponent<TweenAlpha>().enabled = true;
		
    GetComponent<TweenPosition>().PlayForward();
    GetComponent<TweenAlpha>().PlayForward();
	}
		
	//=========================================================================
	// 설정
	//=========================================================================
	public void Play(ReadyItem item)
	{
    //==========================
    gameObject.SetActive(true);
    m_bComplete = false;

    //==========================
    transform.FindChild("ItemBtn").gameObject.SetActive(true);
    transform.FindChild("equipSlot").gameObject.SetActive(false);

    // The item button is refreshed with the item before its name and explanation are written into
    // the labels.
    transform.FindChild("ItemBtn").GetComponent<ready_itemBtn>().Refresh(item);

    transform.FindChild("title").GetComponent<UILabel>().text = item.GetShowName();
    transform.FindChild("explain").GetComponent<UILabel>().text = item.GetExplain();

    //==========================
    GetComponent<TweenPosition>().enabled = true;
    GetComponent<TweenAlpha>().enabled = true;
		
    GetComponent<TweenPosition>().PlayForward();
    GetComponent<TweenAlpha>().PlayForward();
	}

  public bool                         m_bComplete = false;
  public game_sceneMaker              m_SceneMaker = null;
}
