/*
 * Runs one timed effect on a Unit: an item pickup, an equipped item such as the net or trap, or a
 * debuff spread to the other units. The constructor fills per-type constants, and then Initialize
 * shows the floating icon through Begin and ShowAni. Per frame, UpdateTime runs Active once after
 * the m_time delay, and later calls End and Destroy; UpdateEvent drives the net projectile, the
 * trap and the transparency blink. Area effects hand each affected unit a Clone that is already
 * marked used, so the receivers only show the icon, run their own timer and undo the effect in
 * End.
 */
using UnityEngine;
using System.Collections;


/// <summary>
/// The parameterless constructor leaves every field at its default and is what Clone builds on; the
/// two-argument constructor sets the per-type values.
/// </summary>
public class Buff {

	#region BuffType
	/// <summary>
	/// The _S/_M/_L suffixes only select different constants in the constructor. The members named
	/// ...All are the ones Active spreads to the other units in the scene.
	/// </summary>
	public enum BuffType
	{
		HPPlus_S,
		HPPlus_M,
		HPPlus_L,
		SPPlus_S,
		SPPlus_M,
		SPPlus_L,
		SpeedPlus_S,
		SpeedPlus_M,
		SpeedMinus_S,
		SpeedMinus_M,
		HPMinusAll_S,
		HPMinusAll_M,
		HPMinusAll_L,
		SPMinusAll_S,
		SPMinusAll_M,
		SPMinusAll_L,
		SpeedMinusAll_S,
		SpeedMinusAll_M,
		CtrlReverseAll_S,
		CtrlReverseAll_M,
		ViewReverseAll_S,
		ViewReverseAll_M,
		SightDecreaseAll_S,
		SightDecreaseAll_M,
		NetAttack,
		Trap,
		Transparent,
		TransparentFast,
		Acceleration,
		Scanner,

		NetAttackSlow,
		NetAttackFast,

		HPMinus10,
		HPMinus30,
		HPMinus50,
		SPMinus10,
		SPMinus30,
		SPMinus50,
		Change,
		ChangeNotMe,
		Teleport,
		TeleportNear,
		Key,
		HalfKey,

		/// <summary>
		/// BuffCount stays last, so its value equals the number of members before it (44).
		/// </summary>
		BuffCount
	};
	#endregion

	#region Variable
	/// <summary>
	/// Set only by the constructor or by Clone; every branch in the constructor, Active, End and
	/// UpdateEvent keys on it.
	/// </summary>
	BuffType m_type;
	/// <summary>
	/// Delay in seconds before Active runs. It is zero unless the constructor sets it (2.5 for
	/// ChangeNotMe, 3 for Teleport, TeleportNear and Change), and Clone does not copy it.
	/// </summary>
	float m_time;
	/// <summary>
	/// Seconds after the m_time delay before End may run. A value of 0 means the effect is instant,
	/// and the buff ends once m_aniTime has passed. Skills and NetAttack may change it after
	/// construction.
	/// </summary>
	public float m_duringTime;
	/// <summary>
	/// Meaning depends on the type: an HP or SP amount (cast to int in Active), a speed ratio, or
	/// the alpha a Transparent unit fades to.
	/// </summary>
	public float m_param;
	/// <summary>
	/// Reset by Initialize and advanced only by UpdateTime. It is compared against m_time,
	/// m_duringTime and m_aniTime.
	/// </summary>
	float m_elapsedTime;
	/// <summary>
	/// Time since the last blink step; the blinks in UpdateTime and UpdateEvent only step once it
	/// reaches 0.2 s.
	/// </summary>
	float m_blinkElapsedTime;
	/// <summary>
	/// Becomes true when Active runs, and that stops UpdateTime from calling Active a second time.
	/// Clones start with it set to true, so they never reapply or re-spread the effect.
	/// </summary>
	bool m_used;
	
	public string m_image;
	public string m_text;
	public string m_eqImage;
	/// <summary>
	/// Name of the prefab that NetAttack and TrapSetup spawn into m_itemResult.
	/// </summary>
	public string m_eqImageResult;
	GameObject m_item;
	/// <summary>
	/// The spawned net projectile or trap object; UpdateEvent tests its collider, and UpdateTime
	/// destroys it when the buff ends.
	/// </summary>
	GameObject m_itemResult;
	/// <summary>
	/// Cleared only by Destroy; while it is false, UpdateEvent returns at once.
	/// </summary>
	public bool m_enable;
	/// <summary>
	/// Trap state: 0 means the placing unit has not yet stood on the trap, 1 means it is on it, and
	/// 2 means it has stepped off and the trap is armed.
	/// </summary>
	int m_status;
	public Transform m_trans;
	/// <summary>
	/// How long the floating icon lives (1.5 s by default). It is also a lower bound on when End
	/// can run.
	/// </summary>
	float m_aniTime;
	/// <summary>
	/// Length of the fading blink before the icon is removed. It stays 0, so there is no blink,
	/// unless the constructor sets it (Acceleration and Scanner use 1).
	/// </summary>
	float m_removeBlinkTime;
	/// <summary>
	/// Alternates the direction of the icon fade in UpdateTime. The Transparent blink in
	/// UpdateEvent uses it as a latch instead.
	/// </summary>
	bool m_reverseUpdate;
	Color m_tm_color;
	Color m_tm_outline_color;
	public bool m_accumulated;
	public bool m_canOverlap;
	public bool m_enableRemove;
	/// <summary>
	/// m_speed, m_dirStart and m_dir move the net: m_dir is the integrated position and m_dirStart
	/// the unit direction.
	/// </summary>
	float m_speed;
	Vector3 m_dirStart;
	Vector3 m_dir;
	/// <summary>
	/// The unit that created the buff. Clones keep it, so the Trap and Acceleration skill lookups
	/// read the creator's user, not the holder's.
	/// </summary>
	public Unit m_owner;
	#endregion

	#region Init & End & Clam
	public Buff()
	{
	}

	/// <summary>
	/// Sets the shared defaults first, and each branch overrides only what its type needs. Any type
	/// not listed keeps 1 s for duration and 1.5 s for the icon.
	/// </summary>
	public Buff(Unit owner, BuffType type)
	{

		m_type = type;
		m_duringTime = 1.0f;
		m_aniTime = 1.5f;
		m_accumulated = true;
		m_canOverlap = false;
		m_enableRemove = false;
		m_owner = owner;
		m_tm_color = Color.white;
		m_tm_outline_color = Color.black;

		// Example for an instant type such as HPPlus_S: m_time 0 lets Active run on the first
		// UpdateTime. The end check needs elapsed >= 0 + 0 and elapsed >= 1.5, so the buff ends
		// after 1.5 s, when its icon has finished.
		if (m_type == BuffType.HPPlus_S)
		{
			m_image = "hp_s";
            	m_text = LanguageManager.GetInst().GetText("BUFF_HPPLUS");
			m_param = 10.0f;
			m_duringTime = 0;
			// Color takes components from 0 to 1, so 8-bit channel values are divided by 255.
			m_tm_color = new Color(221.0f/255.0f, 84.0f/255.0f, 47.0f/255.0f);
			m_tm_outline_color = Color.white;
		}
		else if(m_type == BuffType.SPPlus_S)
		{
			m_image = "sp_s";
            	m_text = LanguageManager.GetInst().GetText("BUFF_SPPLUS");
			m_param = 999f;
			m_duringTime = 0;
			m_tm_color = new Color(221.0f/255.0f, 84.0f/255.0f, 47.0f/255.0f);
			m_tm_outline_color = Color.white;

		}
		else if(m_type == BuffType.ChangeNotMe)
		{
			m_time = 2.5f;
            	m_text = LanguageManager.GetInst().GetText("BUFF_CHANGE");
			m_duringTime = 0;
			m_image = "pchange";
			m_tm_color = new Color(221.0f/255.0f, 84.0f/255.0f, 47.0f/255.0f);
			m_tm_outline_color = Color.white;
		}
		else if ( m_type == BuffType.HPMinusAll_S)
		{
			m_image = "php_s";
            	m_text = LanguageManager.GetInst().GetText("BUFF_HPMINUS");
			m_param = -10.0f;
			m_duringTime = 0;
			m_tm_color = new Color(114.0f/255.0f, 45.0f/255.0f, 218.0f/255.0f);
			m_tm_outline_color = Color.white;
		}
		else if ( m_type == BuffType.HPMinusAll_M)
		{
			m_image = "php_l";
            	m_text = LanguageManager.GetInst().GetText("BUFF_HPMINUS");
			m_param = -20.0f;
			m_duringTime = 0;
			m_tm_color = new Color(114.0f/255.0f, 45.0f/255.0f, 218.0f/255.0f);
			m_tm_outline_color = Color.white;
		}
		else if(m_type == BuffType.SPMinusAll_S)
		{
			m_image = "psp_s";
            	m_text = LanguageManager.GetInst().GetText("BUFF_SPMINUS");
			m_param = -50f;
			m_duringTime = 0;
			m_tm_color = new Color(114.0f/255.0f, 45.0f/255.0f, 218.0f/255.0f);
			m_tm_outline_color = Color.white;			
		}
		else if(m_type == BuffType.CtrlReverseAll_S)
		{
			m_image = "control_s";
            	m_text = LanguageManager.GetInst().GetText("BUFF_CTRLREVERSE");
			// The end check needs elapsed >= 7 and elapsed >= 1.5, so this debuff lasts 7 s.
			// m_enableRemove makes ShowAni add the debuff effect on used copies.
			m_duringTime = 7.0f;
			m_enableRemove = true;
			m_tm_color = new Color(114.0f/255.0f, 45.0f/255.0f, 218.0f/255.0f);
			m_tm_outline_color = Color.white;
		}
		else if(m_type == BuffType.ViewReverseAll_S)
		{
			m_image = "mirror_s";
            	m_text = LanguageManager.GetInst().GetText("BUFF_VIEWREVERSE");
			m_duringTime = 7.0f;
			m_enableRemove = true;
			m_tm_color = new Color(114.0f/255.0f, 45.0f/255.0f, 218.0f/255.0f);
			m_tm_outline_color = Color.white;
		}
		else if(m_type == BuffType.SightDecreaseAll_S)
		{
			m_image = "blind_s";
            	m_text = LanguageManager.GetInst().GetText("BUFF_SIGHTCURSE");
			m_duringTime = 7.0f;
			m_enableRemove = true;
			m_tm_color = new Color(114.0f/255.0f, 45.0f/255.0f, 218.0f/255.0f);
			m_tm_outline_color = Color.white;
		}
		else if(m_type == BuffType.SpeedMinusAll_S)
		{
			m_image = "pspeed_s";
            	m_text = LanguageManager.GetInst().GetText("BUFF_SPEEDMINUS");
			m_param = 0.325f;
			m_duringTime = 7.0f;
			m_enableRemove = true;
			m_tm_color = new Color(114.0f/255.0f, 45.0f/255.0f, 218.0f/255.0f);
			m_tm_outline_color = Color.white;
		}
		else if(m_type == BuffType.NetAttack)
		{
			m_image = "none";
			m_eqImage = "aitem_net_icon";
			m_eqImageResult = "aitem_net_projectile";
			// Large enough that the timer never ends the buff on its own. NetAttack replaces it
			// with the flight time, and a trap ends only through Destroy when it fires.
			m_duringTime = 100000000;
			m_accumulated = false;
			m_canOverlap = true;
		}
		else if(m_type == BuffType.NetAttackSlow)
		{
			m_image = "none";
			m_duringTime = 3.25f;
			m_param = 0.425f;
			m_canOverlap = true;
		}
		else if(m_type == BuffType.NetAttackFast)
		{
			m_image = "none";
			m_duringTime = 2f;
			m_param = 0.325f;
			m_canOverlap = true;			
		}
		else if(m_type == BuffType.Trap)
		{
			m_image = "none";
			m_eqImage = "aitem_trap_icon";
			m_eqImageResult = "aitem_trap";
			m_duringTime = 100000000;
			m_accumulated = false;		
			m_canOverlap = true;		
		}
		else if(m_type == BuffType.Transparent)
		{
			m_image = "none";
			m_eqImage = "aitem_invisible_icon";
			m_duringTime = 4.75f;
			m_param = 0.5f;
			m_canOverlap = true;
		}
		else if(m_type == BuffType.TransparentFast)
		{
			m_accumulated = false;
			m_image = "none";
			m_eqImage = "aitem_invisible_icon";
			m_duringTime = 4.75f;
			m_param = 0.2f;
			m_canOverlap = true;
		}
		else if(m_type == BuffType.Acceleration)
		{
			m_image = "speed_s";
            	m_text = LanguageManager.GetInst().GetText("BUFF_SPEEDPLUS");
			m_eqImage = "aitem_speed_icon";
			m_duringTime = 2.5f;
			// Keeps the icon up for the whole boost instead of the default 1.5 s; Acceleration()
			// resyncs the two after skills lengthen the duration.
			m_aniTime = m_duringTime;
			m_removeBlinkTime = 1f;
			m_param = 0.35f;
			m_canOverlap = true;
			m_tm_color = new Color(221.0f/255.0f, 84.0f/255.0f, 47.0f/255.0f);
			m_tm_outline_color = Color.white;			
		}
		else if(m_type == BuffType.Scanner)
		{
			m_image = "scanner";
			m_eqImage = "aitem_scanner_icon";
            	m_text = LanguageManager.GetInst().GetText("BUFF_SCANNER");
			m_duringTime = 5;
			// As with Acceleration: the icon stays for the full 5 s and blinks during its last
			// second.
			m_aniTime = m_duringTime;
			m_removeBlinkTime = 1f;
			m_canOverlap = true;
			m_tm_color = new Color(221.0f/255.0f, 84.0f/255.0f, 47.0f/255.0f);
			m_tm_outline_color = Color.white;
		}
		else if(m_type == BuffType.Teleport)
		{
			m_time = 3.0f;
			m_duringTime = 0f;
			m_image = "warp";
		}
		else if(m_type == BuffType.TeleportNear)
		{
			m_time = 3.0f;
			m_duringTime = 0f;
			m_image = "pwarp";
		}
		else if(m_type == BuffType.Key)
		{
			m_image = "key_s";
			m_duringTime = 100000000;
		}
		else if(m_type == BuffType.HalfKey)
		{
			m_image = "key_m";
			m_duringTime = 100000000;
		}
		else if( m_type == BuffType.HPPlus_M)
		{
			m_image = "hp_m";
			m_param = 20.0f;
			m_duringTime = 0;
		}
		else if( m_type == BuffType.HPPlus_L)
		{
			m_image = "hp_l";
			m_param = 30.0f;
			m_duringTime = 0;
		}
		else if(m_type == BuffType.SPPlus_M)
		{
			m_image = "sp_m";
			m_param = 2f;
			m_duringTime = 0;
		}
		else if(m_type == BuffType.SPPlus_L)
		{
			m_image = "sp_l";
			m_param = 50f;
			m_duringTime = 0;
		}
		else if(m_type == BuffType.SpeedMinus_S)
		{
			m_duringTime = 3.0f;
			m_param = -1.0f;
			m_image = "pspeed_s";
		}
		else if(m_type == BuffType.SpeedMinus_M)
		{
			m_duringTime = 5.0f;
			m_param = -1.0f;
			m_image = "pspeed_m";			
		}
		else if(m_type == BuffType.SpeedPlus_S)
		{
			m_duringTime = 3.0f;
			m_param = 1.0f;
			m_image = "speed_s";
		}
		else if(m_type == BuffType.SpeedPlus_M)
		{
			m_duringTime = 5.0f;
			m_param = 1.0f;
			m_image = "speed_m";	
		}
		else if( m_type == BuffType.HPMinus10)
		{
			m_image = "php_s";
			m_param = -10.0f;
			m_duringTime = 0;
		}
		else if( m_type == BuffType.HPMinus30)
		{
			m_image = "php_m";
			m_param = -30.0f;
			m_duringTime = 0;
		}
		else if( m_type == BuffType.HPMinus50)
		{
			m_image = "php_l";
			m_param = -50.0f;
			m_duringTime = 0;
		}
		else if(m_type == BuffType.SPMinus10)
		{
			m_image = "psp_s";
			m_param = -10.0f;
			m_duringTime = 0;
		}
		else if(m_type == BuffType.SPMinus30)
		{
			m_image = "psp_m";
			m_param = -30.0f;
			m_duringTime = 0;
		}
		else if(m_type == BuffType.SPMinus50)
		{
			m_image = "psp_l";
			m_param = -50.0f;
			m_duringTime = 0;
		}
		else if(m_type == BuffType.Change)
		{
			m_time = 3.0f;
			m_duringTime = 0;
			m_image = "change";
		}
		else if ( m_type == BuffType.HPMinusAll_L)
		{
			m_image = "php_l";
			m_param = -50.0f;
			m_duringTime = 0;
		}
		else if(m_type == BuffType.SPMinusAll_M)
		{
			m_image = "psp_m";
			m_param = -30.0f;
			m_duringTime = 0;			
		}
		else if(m_type == BuffType.SPMinusAll_L)
		{
			m_image = "psp_l";
			m_param = -50.0f;
			m_duringTime = 0;	
		}
		else if(m_type == BuffType.CtrlReverseAll_M)
		{
			m_image = "control_m";
			m_duringTime = 7.0f;
			m_enableRemove = true;
		}
		else if(m_type == BuffType.ViewReverseAll_M)
		{
			m_image = "mirror_m";
			m_duringTime = 7.0f;		
			m_enableRemove = true;
		}
		else if(m_type == BuffType.SightDecreaseAll_M)
		{
			m_image = "blind_m";
			m_duringTime = 7.0f;
			m_enableRemove = true;
		}
		else if(m_type == BuffType.SpeedMinusAll_M)
		{
			m_image = "pspeed_m";
			m_param = 0.675f;
			m_duringTime = 7.0f;
			m_enableRemove = true;
		}
	}
	#endregion

	#region public method

	public bool IsUsed()
	{
		return m_used;
	}

	public BuffType GetType()
	{
		return m_type;
	}

	public float GetDuringTime()
	{
		return m_duringTime;
	}


	/// <summary>
	/// Builds the floating icon unless m_image is "none". For "none" types m_item and m_trans stay
	/// null, and every UI method after this checks m_item first.
	/// </summary>
	public void Begin(Unit unit)
	{
		m_enable = true;

		if(m_image != "none")
		{
			Object obj = ItemManager.GetInst().GetBuffUIObj();
			m_item = Object.Instantiate(obj, Vector3.zero, Quaternion.identity) as GameObject;
			
			// The local player's own unit gets a sorting order 6 higher on the sprite and every
			// text mesh, so its icons draw above the other units' icons.
			bool isPlayer = false;
			if(unit == unit.sceneMaker.myUnit)
			{
				isPlayer = true;
			}
			
			m_trans = m_item.transform;
			// Parented to the unit so the icon follows it; ShowAni then sets the local position
			// and scale.
			m_trans.parent = unit.transform;

			m_item.GetComponent<tk2dSprite>().SetSprite("item_" + m_image);
			if(isPlayer == true)
			{
				tk2dSprite ts = m_item.GetComponent<tk2dSprite>();
				ts.SortingOrder = ts.SortingOrder + 6;
			}

			// Child 0 holds the main text mesh, and each of its children is a copy of the same
			// text drawn in the outline color.
			m_trans.GetChild(0).GetComponent<tk2dTextMesh>().font = LanguageManager.GetInst().GetTk2dFontData();
			m_trans.GetChild(0).GetComponent<tk2dTextMesh>().text = m_text;
			m_trans.GetChild(0).GetComponent<tk2dTextMesh>().color = m_tm_color;
			if(isPlayer == true)
			{
				m_trans.GetChild(0).GetComponent<tk2dTextMesh>().SortingOrder += 6;
			}

			for(int i = 0; i < m_trans.GetChild(0).childCount;i++)
			{
				m_trans.GetChild(0).GetChild(i).GetComponent<tk2dTextMesh>().font = LanguageManager.GetInst().GetTk2dFontData();
				m_trans.GetChild(0).GetChild(i).GetComponent<tk2dTextMesh>().text = m_text;
				m_trans.GetChild(0).GetChild(i).GetComponent<tk2dTextMesh>().color = m_tm_outline_color;
				if(isPlayer == true)
				{
					m_trans.GetChild(0).GetChild(i).GetComponent<tk2dTextMesh>().SortingOrder += 6;
				}
			}

			ShowAni(unit);
		}
	}

	/// <summary>
	/// Toggles the renderers of the sprite, the main text and every outline copy; it does nothing
	/// once the icon is gone.
	/// </summary>
	public void SetBuffUIVisible(bool isVisible)
	{
		if(m_item != null)
		{
			m_item.renderer.enabled = isVisible;
			m_trans.GetChild(0).renderer.enabled = isVisible;
			
			for(int i = 0; i < m_trans.GetChild(0).childCount;i++)
			{
				m_trans.GetChild(0).GetChild(i).renderer.enabled = isVisible;
			}
		}
	}


	/// <summary>
	/// Changes only the alpha channel of the sprite and all text meshes, so the per-type colors
	/// survive fades.
	/// </summary>
	public void SetBuffUIAlpha(float alpha)
	{
		if(m_item != null)
		{
			tk2dSprite s = m_trans.GetComponent<tk2dSprite>();
			Color c = s.color;
			c.a = alpha;
			s.color = c;

			tk2dTextMesh tm = m_trans.GetChild(0).GetComponent<tk2dTextMesh>();
			Color tm_c = tm.color;
			tm_c.a = alpha;
			tm.color = tm_c;
			
			for(int i = 0; i < m_trans.GetChild(0).childCount;i++)
			{
				tk2dTextMesh tm2 = m_trans.GetChild(0).GetChild(i).GetComponent<tk2dTextMesh>();
				Color tm_c2 = tm2.color;
				tm_c2.a = alpha;
				tm2.color = tm_c2;
			}
		}
	}

	/// <summary>
	/// Shared by Begin and by Initialize when an icon already exists. It hides the icon if needed,
	/// mirrors it with the unit, places it beside its text and starts the rise animation.
	/// </summary>
	void ShowAni(Unit unit)
	{
		// The debuff effect appears only when m_used is already true, as it is for the clones area
		// debuffs hand to other units. It lasts m_duringTime.
		if(m_enableRemove == true && m_used == true)
		{
			unit.AddEffect("debuff", new Vector3(0f, 0.5f, -1f), m_duringTime, true);
		}
		
		// A transparent or bush-hidden enemy must not reveal itself through its icon, so the icon
		// starts hidden for any unit other than the local one.
		if(unit != unit.sceneMaker.myUnit)
		{
			if(unit.IsOnTransparent() == true || unit.bush != null)
			{
				SetBuffUIVisible(false);
			}
		}
		
		
		float flipx = 1f;
		if(unit.transform.localScale.x < 0f)
		{
			flipx = -1f;
		}
		
		
		// ChangeNotMe hands every other unit a clone before its own activation. The clones carry
		// m_used = true, so their own ShowAni does not run this loop again.
		if(m_type == BuffType.ChangeNotMe && m_used == false)
		{
			foreach(GameObject goTemp in unit.sceneMaker.units)
			{
				Unit target = goTemp.GetComponent<Unit>();
				if(unit != target)
				{
					target.AddBuff(Clone());
				}
			}
		}
		
		
		m_trans.localScale = new Vector3(1f * flipx, 1f, 1f);
		tk2dTextMesh tm = m_trans.GetChild(0).GetComponent<tk2dTextMesh>();
		// Places the icon to the left of its text by half the text's estimated width plus 0.15.
		// For example, a text 2 units wide gives x = -1.15, or +1.15 when the unit faces the other
		// way.
		float textHalfLength = tm.GetEstimatedMeshBoundsForString(tm.text).size.x/2;
		m_trans.localPosition = new Vector3((-textHalfLength - 0.15f)*flipx, 0.5f, -1f);
		
		// Buff is not a MonoBehaviour, so the coroutine runs on the unit.
		unit.StartCoroutine(PlayMoveAni());
	}

	/// <summary>
	/// Stops any running tween on the icon, waits 0.01 s, then raises it 1.1 units in 0.5 s with a
	/// bounce. The null check covers an icon destroyed during the wait.
	/// </summary>
	IEnumerator PlayMoveAni()
	{
		iTween.Stop(m_item);
		yield return new WaitForSeconds(0.01f);
		if(m_item != null)
		{
			iTween.MoveBy(m_item, iTween.Hash("y",1.1f, "islocal",true, "time", 0.5f,"easetype", iTween.EaseType.easeOutBounce));			
		}
	}

	public GameObject GetItemObj()
	{
		return m_item;
	}

	/// <summary>
	/// The new x is scale.x × -|old x|, so the icon keeps the side that matches the facing. For
	/// example, scale.x -1 with old x -1.15 gives 1.15. It does nothing once the icon is destroyed.
	/// </summary>
	public void SetScale(Vector3 scale)
	{
		if(m_item)
		{
			m_trans.localScale = scale;
			Vector3 oldPos = m_trans.localPosition;
			m_trans.localPosition = new Vector3(scale.x * -Mathf.Abs(oldPos.x), oldPos.y, oldPos.z);
		}
	}

	/// <summary>
	/// Undoes the effect on the unit that holds this buff. For area debuffs that is each target's
	/// clone as well as the caster's original, so each holder turns its own state off.
	/// </summary>
	void End(Unit unit)
	{
		if(m_type == BuffType.CtrlReverseAll_S || m_type == BuffType.CtrlReverseAll_M)
		{
			unit.ControllerReverse(false);
		}
		else if(m_type == BuffType.ViewReverseAll_S || m_type == BuffType.ViewReverseAll_M)
		{
			unit.ViewReverse(false);
		}
		else if(m_type == BuffType.SightDecreaseAll_S || m_type == BuffType.SightDecreaseAll_M)
		{
			unit.SightReduce(false);
		}
		else if(m_type == BuffType.SpeedMinusAll_S || m_type == BuffType.SpeedMinusAll_M)
		{
			unit.SpeedReduce(false);
		}
		else if(m_type == BuffType.Transparent)
		{
			unit.RemoveTransparent();
		}
		else if(m_type == BuffType.NetAttackSlow)
		{
			// A net whose effect prefab was missing left no effect to remove.
			Transform netEffect = unit.transform.FindChild("netEffect");
			if(netEffect != null)
				Object.Destroy(netEffect.gameObject);
		}
		else if(m_type == BuffType.Scanner)
		{
			// Only the local user's scan revealed anything, so only it hides again: units in a
			// different bush become invisible, and transparent units go back to alpha 0.
			if(unit.user == UserManager.GetInst().myUser)
			{
				foreach(GameObject goTemp in unit.sceneMaker.units)
				{
					Unit target = goTemp.GetComponent<Unit>();
					if(target != unit && target.isDead == false)
					{
						if(unit.bushId != target.bushId)
						{
							if(target.bush != null)
							{
								target.SetVisible(false);
							}
						}

						if(target.IsOnTransparent() == true)
						{
							target.OnAlphaUpdate(0f);
							target.alpha = 0f;
						}
					}
				}

				BushManager.GetInst().SetVisibleAllHideObj(unit, false);
			}
		}
	}

	/// <summary>
	/// Restarts the timer and takes m_used from the template, so a used buff stays used and does
	/// not run Active again. It then builds the icon or replays its animation.
	/// </summary>
	public void Initialize(Unit unit, Buff buffTemplate)
	{
		m_elapsedTime = 0f;
		
		m_used = buffTemplate.m_used;
		
		m_enable = true;

		// A new Transparent buff first makes the unit visible unless it is in a bush; the fade in
		// Transparent() then sets the real alpha.
		if(m_type == BuffType.Transparent)
		{
			if(unit.bush == null)
			{
				unit.SetVisible(true);
			}
		}


		if(m_item == null)
		{
			Begin(unit);
		}
		else
		{
			ShowAni(unit);
		}

	}

	/// <summary>
	/// Per-frame behaviour for the net, trap and Transparent types. It stops working as soon as
	/// Destroy clears m_enable.
	/// </summary>
	public void UpdateEvent(Unit unit, float dt)
	{

		if(m_enable == false)
		{
			return;
		}
		
		if(m_type == BuffType.NetAttack)
		{
			// The visible net is moved by the iTween MoveTo. For the hit test the net is moved to
			// the integrated m_dir, and goPos is put back at the end. For example, at speed 9.5
			// and dt 0.02, m_dir advances 0.19 along m_dirStart each frame.
			Vector3 goPos = m_itemResult.transform.localPosition;
			m_dir += m_dirStart * m_speed * dt;
			m_itemResult.transform.localPosition = m_dir;
			
			foreach(GameObject goTemp in unit.sceneMaker.units)
			{
				Unit target = goTemp.GetComponent<Unit>();
				// Tests child 1's collider against the netPos of every other live unit; the first
				// hit is handled and the loop breaks.
				if(unit != target && m_itemResult.transform.GetChild(1).collider2D.OverlapPoint(target.netPos) == true && target.isDead == false)
				{
					// Ends the buff, removes the projectile and clears any earlier net effect on
					// the target so the new one replaces it.
					Destroy();

					Object.Destroy(m_itemResult);

					Transform netEffect = target.transform.FindChild("netEffect");
					if(netEffect != null)
					{
						Object.Destroy(netEffect.gameObject);
					}

					if(Tutorial.GetInst().IsEnable() == true)
					{
						Tutorial.GetInst().NetAttacked(unit, target);
					}
					SoundManager.GetSingleton().PlayShot("snd_rope_act");
					// Any positive NetAttackInvalidity value protects the target from the stun and
					// the slow, but the attacker's own speed buffs below still apply.
					bool invalidity = false;
					float invProb = target.user.GetSkillValuePer(Skill.SkillType.NetAttackInvalidity, 0, unit);
					if(invProb > 0f)
					{
						invalidity = true;
					}

					// Two separate skills can stun, and each applies its own Stun call.
					float stun = unit.user.GetSkillValue(Skill.SkillType.NetAttackStun, 0, target);
					if(stun > 0f && invalidity == false)
					{
						target.Stun(stun);
					}
					float skillTargetTime = unit.user.GetSkillValuePer(Skill.SkillType.NetAttackTargetStun, 1, target);
					if(skillTargetTime > 0f && invalidity == false)
					{
						target.Stun(skillTargetTime);
					}


					float mySpeedUpTime = unit.user.GetSkillValue(Skill.SkillType.NetAttackMySpeedUp, 0, target);
					float mySpeedRatio = unit.user.GetSkillValue(Skill.SkillType.NetAttackMySpeedUp, 1, target);
					if(mySpeedUpTime > 0f)
					{
						// The attacker's reward boost takes its duration and ratio from the skill
						// values instead of the NetAttackFast defaults.
						Buff mySpeedUpBuff = new Buff(unit, Buff.BuffType.NetAttackFast);
						mySpeedUpBuff.m_duringTime = mySpeedUpTime;
						mySpeedUpBuff.m_param = mySpeedRatio;
						unit.ReserveBuff(mySpeedUpBuff);
					}
					
					float skillMySpeedUp = unit.user.GetSkillValuePer(Skill.SkillType.NetAttackStrikerSpeedUp, 0, target);
					if(skillMySpeedUp > 0f)
					{
						Buff mySpeedUpBuff = new Buff(unit, Buff.BuffType.Acceleration);
						unit.ReserveBuff(mySpeedUpBuff);
					}
					
					float targetSpeedDown = unit.user.GetSkillValue(Skill.SkillType.NetAttackSpeedReduce, 0, target);
					float targetSpeedDownTime = unit.user.GetSkillValue(Skill.SkillType.NetAttackSpeedReduceTime, 0, target);						
					
					if(invalidity == false)
					{
						Buff netAttackSlowBuff = new Buff(target, Buff.BuffType.NetAttackSlow);
						// The skill values scale the slow. For example, a time value of 0.2 gives
						// 3.25 × 1.2 = 3.9 s, and a power value of 0.5 gives 0.425 × 1.5 = 0.6375.
						netAttackSlowBuff.m_duringTime += netAttackSlowBuff.m_duringTime * targetSpeedDownTime;
						netAttackSlowBuff.m_param += netAttackSlowBuff.m_param * targetSpeedDown;
						
						target.AddBuff(netAttackSlowBuff);


						//Sp restoration
						float spUpValue = target.user.GetSkillValuePer(Skill.SkillType.NetAttackSpUp, 1, unit);
						
						if(spUpValue > 0f)
						{
							target.OffsetSp(spUpValue);
						}


						Object netEffectObj = ItemManager.GetInst().GetItemObj("aitem_net_effect");
						if(netEffectObj)
						{
							GameObject go = Object.Instantiate(netEffectObj, Vector3.zero, Quaternion.identity) as GameObject;
							// The name is what End of NetAttackSlow and later hits look up to
							// remove it. The effect grows from zero to full size over 1 s.
							go.name = "netEffect";
							go.transform.parent = target.transform;
							go.transform.localPosition = new Vector3(0f, 0.3f, -0.01f);
							go.transform.localScale = Vector3.zero;
							iTween.ScaleTo(go, iTween.Hash("scale", new Vector3(1f,1f,1f), "time", 1f, "easetype", iTween.EaseType.easeOutElastic));
						}
					}
					
					break;
					
				}
			}
			
			m_itemResult.transform.localPosition = goPos;			
		}
		else if(m_type == BuffType.Trap)
		{
				// The placing unit has to step onto the trap and then off it before the trap arms,
				// which stops it firing the moment it is placed. Once armed, the loop does not
				// skip the placing unit.
				if(m_itemResult.collider2D.OverlapPoint(unit.netPos) == true && m_status == 0)
				{
					m_status = 1;
				}
				else if(m_itemResult.collider2D.OverlapPoint(unit.netPos) == false && m_status == 1)
				{
					m_status = 2;
				}
				
				if(m_status == 2)
				{
					foreach(GameObject goTemp in unit.sceneMaker.units)
					{
						Unit target = goTemp.GetComponent<Unit>();
						if(m_itemResult.collider2D.OverlapPoint(target.netPos) == true && target.isDead == false)
						{
							// Stun time starts at 2 s, grows by the TrapStunTimeUp fraction, then
							// doubles if TrapStunTimeIncrease is positive. For example, a value of
							// 0.5 gives 3 s, and doubling gives 6 s.
							float actTime = 2f;
							SoundManager.GetSingleton().PlayShot("snd_trap_out");
							float skill_TimeUp = m_owner.user.GetSkillValue(Skill.SkillType.TrapStunTimeUp, 0, target);
							actTime += actTime * skill_TimeUp;
							
							float skill_TimeIncreaseValue = m_owner.user.GetSkillValuePer(Skill.SkillType.TrapStunTimeIncrease, 0, target);
							if(skill_TimeIncreaseValue > 0f)
							{
								actTime *= 2;
							}


							bool invalidity = false;
							float invProb = target.user.GetSkillValuePer(Skill.SkillType.TrapInvalidity, 0, target);
							if(invProb > 0f)
							{
								invalidity = true;
							}

							// The trap is used up whether or not the target was protected; only
							// the stun and the removal of transparency are skipped.
							if(target.user.ReadyItemActive(ReadyItem.ItemType.DefenceTrap) == true)
							{
								invalidity = true;
							}							

							if(invalidity == false)
							{
								target.Stun(actTime);
								target.RemoveTransparent();
							}
							Destroy();
							m_itemResult.GetComponent<ATrap_obj>().Destroy();
							Object.Destroy(m_itemResult);
							
							break;
						}
					}
				}
		}
		else if(m_type == BuffType.Transparent)
		{
			// Only the local unit sees its own invisibility blink. The blink starts in the last
			// second of m_time + m_duringTime: with 0 + 4.75 that is 3.75 s. It is a single
			// ping-pong tween between m_param and 0.25, started once because of the latch.
			if(unit == unit.sceneMaker.myUnit)
			{
				float flickerTime = 1f;
				if(m_elapsedTime >= m_time + m_duringTime - flickerTime && m_blinkElapsedTime >= 0.2f)
				{
					m_blinkElapsedTime = 0f;

					if(m_reverseUpdate == false)
					{
						iTween.ValueTo(unit.gameObject, iTween.Hash("name","alphablink", "from",m_param, "to",0.25f, "time",0.2f, "onupdate","OnAlphaUpdate", "looptype", "pingpong"));
						m_reverseUpdate = true;
					}
				}
			}
		}
		
	}

	/// <summary>
	/// Drives the lifecycle from accumulated time. Active runs once after m_time. The end check
	/// needs both m_duringTime + m_time and m_aniTime to have passed, so the icon animation always
	/// finishes first. The else-if keeps End out of the same call as Active.
	/// </summary>
	public void UpdateTime(Unit unit, float deltaTime)
	{
		m_elapsedTime += deltaTime;

		m_blinkElapsedTime += deltaTime;
		
		//Buff Activate (start)
		if(m_elapsedTime >= m_time && m_used == false)
		{
			Active(unit);		
		}//Buff DeActivate(end)
		else if(m_elapsedTime >= m_duringTime + m_time && m_used == true && m_elapsedTime >= m_aniTime)
		{
			End(unit);

			Object.Destroy(m_itemResult);
			
			Destroy();
		}

		// The icon lives for m_aniTime. During its last m_removeBlinkTime seconds it alternates
		// fading from 1 to 0.5 and back every 0.2 s. For a Scanner that means blinking from 4 s
		// and removal at 5 s.
		if(m_item != null)
		{
			if(m_elapsedTime >= m_aniTime)
			{
				Object.Destroy(m_item);
				m_item = null;
			}
			else if(m_elapsedTime >= m_aniTime - m_removeBlinkTime && m_blinkElapsedTime >= 0.2f)
			{
				m_blinkElapsedTime = 0f;
				if(m_reverseUpdate == false)
				{
					iTween.ValueTo(m_item, iTween.Hash("from",1, "to",0.5, "time",0.2f, "onupdate",(System.Action<float>)((newValue) => {
						SetBuffUIAlpha(newValue);
						
					})));
					
					m_reverseUpdate = true;
				}
				else
				{
					iTween.ValueTo(m_item, iTween.Hash("from",0.5, "to",1, "time",0.2f, "onupdate",(System.Action<float>)((newValue) => {
						SetBuffUIAlpha(newValue);
						
					})));
					
					m_reverseUpdate = false;
				}
			}
		}
	}

	/// <summary>
	/// Only clears m_enable; the icon and references remain, and the holder's timer calls keep
	/// running.
	/// </summary>
	public void Destroy()
	{
		m_enable = false;
	}

	#endregion

	//This Method for update while occur only one time. Because of memory and processing context. Equipment Item perform in here.
	void Active(Unit unit)
	{
		//Buff Activation
		m_used = true;
		
		// Activation runs once: m_used is set before the effect so UpdateTime never calls Active
		// again for this buff, and clones built afterwards copy m_used = true.
		if(m_type == BuffType.Teleport || m_type == BuffType.TeleportNear)
		{
			// The bool argument selects the near variant, which lands around the tagger.
			Teleport(unit, m_type == BuffType.TeleportNear);
		}
		else if(m_type == BuffType.HPPlus_S || m_type == BuffType.HPPlus_M || m_type == BuffType.HPPlus_L
		        || m_type == BuffType.HPMinus10 || m_type == BuffType.HPMinus30 || m_type == BuffType.HPMinus50)
		{
			// The float param is truncated to int and widened back, so -10f stays -10, but a
			// fractional value would lose its fraction.
			HPPlus(unit, (int) m_param);
		}
		else if(m_type == BuffType.SPPlus_S  || m_type == BuffType.SPPlus_M || m_type == BuffType.SPPlus_L
		        || m_type == BuffType.SPMinus10 || m_type == BuffType.SPMinus30 || m_type == BuffType.SPMinus50)
		{
			SPPlus(unit, (int) m_param);
		}
		else if(m_type == BuffType.Change || m_type == BuffType.ChangeNotMe)
		{
			// ChangeTagger only marks the unit's scoreUp.
			ChangeTagger(unit, m_type == BuffType.ChangeNotMe);
		}
		else if(m_type == BuffType.HPMinusAll_S || m_type == BuffType.HPMinusAll_M || m_type == BuffType.HPMinusAll_L)
		{
			// The ...All HP and SP types carry negative params, so the "Plus" helpers apply them
			// as damage to the other units.
			HPPlusAll(unit, (int) m_param);
		}
		else if(m_type == BuffType.SPMinusAll_S || m_type == BuffType.SPMinusAll_M || m_type == BuffType.SPMinusAll_L)
		{
			SPPlusAll(unit, (int) m_param);
		}
		else if(m_type == BuffType.CtrlReverseAll_S || m_type == BuffType.CtrlReverseAll_M)
		{
			ControllerReverse(unit);
		}
		else if(m_type == BuffType.ViewReverseAll_S || m_type == BuffType.ViewReverseAll_M)
		{
			ViewReverse(unit);
		}
		else if(m_type == BuffType.SightDecreaseAll_S || m_type == BuffType.SightDecreaseAll_M)
		{
			SightReduce(unit);
		}
		else if(m_type == BuffType.SpeedMinusAll_S|| m_type == BuffType.SpeedMinusAll_M)
		{
			SpeedReduce(unit);
		}
		else if(m_type == BuffType.NetAttack)
		{
			NetAttack(unit);
		}
		else if(m_type == BuffType.Trap)
		{
			TrapSetup(unit);
		}
		else if(m_type == BuffType.Transparent)
		{
			Transparent(unit);
		}
		else if(m_type == BuffType.Acceleration)
		{
			// Acceleration uses m_owner rather than the holder for its skill lookups.
			Acceleration();
		}
		else if(m_type == BuffType.Scanner)
		{
			Scan(unit);
		}
	}

	/// <summary>
	/// Copies the configuration but sets m_used and m_enable to true, so the receiver skips Active
	/// and does not re-spread the effect. m_time, the timer, m_item, m_trans and m_itemResult are
	/// left at their defaults, so an Initialize call builds a fresh icon through Begin.
	/// </summary>
	Buff Clone()
	{
		return new Buff(){ 
			m_type = m_type, 
			m_duringTime = m_duringTime, 
			m_param = m_param, 
			m_removeBlinkTime = m_removeBlinkTime,
			m_aniTime = m_aniTime,
			m_blinkElapsedTime = m_blinkElapsedTime, 
			m_status = m_status,
			m_accumulated = m_accumulated,
			m_used = true,
			m_enable = true,
			m_image = m_image,
			m_eqImageResult = m_eqImageResult,
			m_canOverlap = m_canOverlap,
			m_enableRemove = m_enableRemove,
			m_owner = m_owner,
			m_text= m_text,
			m_tm_color = m_tm_color,
			m_tm_outline_color = m_tm_outline_color
		};
	}

	/// <summary>
	/// Every other live unit is affected unless its skill value or the DefenceDebuff ready item
	/// protects it. Only the local user's unit has its controls reversed, but every affected unit
	/// gets a clone so its icon shows and its End turns the state off.
	/// </summary>
	void ControllerReverse(Unit unit)
	{
		foreach(GameObject goTemp in unit.sceneMaker.units)
		{
			Unit target = goTemp.GetComponent<Unit>();
			if(unit != target && target.isDead == false)
			{
				float invalidity = target.user.GetSkillValuePer(Skill.SkillType.ControlInverseInvalidity, 0, unit);
				if(invalidity > 0f)
				{
					continue;
				}

				if(target.user.ReadyItemActive(ReadyItem.ItemType.DefenceDebuff) == true)
				{
					continue;
				}

				if(target.user == UserManager.GetInst().myUser)
				{
					target.ControllerReverse(true);
				}
				target.AddBuff(Clone());
			}
		}
	}

	/// <summary>
	/// Same filters and flow as ControllerReverse, applied to the view.
	/// </summary>
	void ViewReverse(Unit unit)
	{
		foreach(GameObject goTemp in unit.sceneMaker.units)
		{
			Unit target = goTemp.GetComponent<Unit>();
			if(unit != target && target.isDead == false)
			{
				float invalidity = target.user.GetSkillValuePer(Skill.SkillType.ViewInverseInvalidity, 0, unit);
				if(invalidity > 0f)
				{
					continue;
				}

				if(target.user.ReadyItemActive(ReadyItem.ItemType.DefenceDebuff) == true)
				{
					continue;
				}

				if(target.user == UserManager.GetInst().myUser)
				{
					target.ViewReverse(true);
				}
				target.AddBuff(Clone());
			}
		}
	}

	/// <summary>
	/// Same filters and flow as ControllerReverse, applied to sight.
	/// </summary>
	void SightReduce(Unit unit)
	{
		foreach(GameObject goTemp in unit.sceneMaker.units)
		{
			Unit target = goTemp.GetComponent<Unit>();
			if(unit != target && target.isDead == false)
			{
				float invalidity = target.user.GetSkillValuePer(Skill.SkillType.SightReducerInvalidity, 0, unit);
				if(invalidity > 0f)
				{
					continue;
				}

				if(target.user.ReadyItemActive(ReadyItem.ItemType.DefenceDebuff) == true)
				{
					continue;
				}


				if(target.user == UserManager.GetInst().myUser)
				{
					target.SightReduce(true);
				}
				target.AddBuff(Clone());
			}
		}
	}

	void SpeedReduce(Unit unit)
	{
		foreach(GameObject goTemp in unit.sceneMaker.units)
		{
			Unit target = goTemp.GetComponent<Unit>();
			if(unit != target && target.isDead == false)
			{
				float invalidity = target.user.GetSkillValuePer(Skill.SkillType.SpeedDownInvalidity, 0, unit);
				if(invalidity > 0f)
				{
					continue;
				}

				if(target.user.ReadyItemActive(ReadyItem.ItemType.DefenceDebuff) == true)
				{
					continue;
				}




				// Unlike the three reversals above, the slow is applied to every affected unit,
				// not only the local user's.
				target.SpeedReduce(true);
				target.AddBuff(Clone());
			}
		}
	}

	void NetAttack(Unit unit)
	{
		// The target point is 50 units along lastNetDir, and the tween runs linearly over 50 / 9.5
		// ≈ 5.26 s. That flight time becomes m_duringTime, so the buff ends when the flight would
		// finish.
		float distance = 50f;
		float speed = 9.5f;
		
		SoundManager.GetSingleton().PlayShot("snd_rope");
		
		Object item = ItemManager.GetInst().GetItemObj(m_eqImageResult);
		m_itemResult = Object.Instantiate(item) as GameObject;
		m_itemResult.transform.localPosition = unit.netPos + new Vector3(0f, 0.25f, -100f);
		m_itemResult.transform.localScale = Vector3.one;
		
		Vector3 posDest = m_itemResult.transform.localPosition + (unit.lastNetDir * distance);
		m_speed = speed;
		m_dirStart = (posDest - m_itemResult.transform.localPosition);
		m_dirStart.Normalize();
		// The start point is placed one GetNetDeltaTime step behind the spawn point, so the first
		// update in UpdateEvent moves the net back onto it.
		m_dir = m_itemResult.transform.localPosition - (m_dirStart * m_speed * unit.GetNetDeltaTime());
		
		// The signed angle from +y gives a rotation equal to the direction's angle from +x. For
		// example, (1,0) gives 90 and a rotation of 0, (0,1) gives 0 and 90, and (-1,0) gives -90
		// and 180.
		float angle = Vector2.Angle(new Vector2(m_dirStart.x, m_dirStart.y), new Vector2(0f, 1f));
		if(m_dirStart.x < 0f)
		{
			angle *= -1f;
		}
		m_itemResult.transform.GetChild(0).localRotation = Quaternion.AngleAxis(-angle + 90f, Vector3.forward);
		
		iTween.MoveTo(m_itemResult, iTween.Hash("x", posDest.x, "y", posDest.y, "islocal", true, "time", distance/speed, "easetype", iTween.EaseType.linear));
		m_duringTime = distance/speed;
	}

	/// <summary>
	/// Spawns the trap just below the placing unit's netPos. m_status starts at 0, so UpdateEvent
	/// waits for the unit to step off before arming it.
	/// </summary>
	void TrapSetup(Unit unit)
	{
		Object item = ItemManager.GetInst().GetItemObj(m_eqImageResult);
		m_itemResult = Object.Instantiate(item) as GameObject;
		m_itemResult.transform.localPosition = unit.netPos + new Vector3(0, -0.2f, -1f);
		m_itemResult.transform.localScale = Vector3.one;
		m_itemResult.GetComponent<ATrap_obj>().BushAreaCheck(unit);
		SoundManager.GetSingleton().PlayShot("snd_trap_in");
	}

	void Acceleration()
	{
		// The two skills compound. For example, SpeedItemUp 0.2 and BuffPowerUp 0.1 give 2.5 × 1.2
		// × 1.1 = 3.3 s, and the power 0.35 × 1.1 = 0.385. This runs in Active, before
		// UpdateTime's end check reads the new duration.
		float skillDurationTime = m_owner.user.GetSkillValue(Skill.SkillType.SpeedItemUp, 0, null);
		m_duringTime += m_duringTime * skillDurationTime;
		float skillPowerUp = m_owner.user.GetSkillValue(Skill.SkillType.BuffPowerUp, 0, null);
		m_duringTime += m_duringTime * skillPowerUp;
		
		m_aniTime = m_duringTime;
		m_param += m_param * skillPowerUp;

		SoundManager.GetSingleton().PlayShot("snd_sboard");
	}

	void Transparent(Unit target)
	{
		float fadeTime = 0.75f;
		// Other players' transparent units fade to alpha 0; they fade only to m_param when the
		// unit is the local one or the local unit has a Scanner buff.
		float transparentParam = 0f;
		if((target == target.sceneMaker.myUnit) || target.sceneMaker.myUnit.IsOnBuff(BuffType.Scanner))
		{
			transparentParam = m_param;
		}


		// Also fades each of the unit's icons to 0 and then hides it. Copies are taken per
		// iteration for the closures, which check for null because the icon may be destroyed
		// mid-tween.
		if(target != target.sceneMaker.myUnit)
		{
			foreach(Buff b in target.GetBuffList())
			{
				GameObject bUIItem = b.m_item;
				Buff uiBuff = b;
				if(bUIItem != null)
				{
					iTween.ValueTo(bUIItem, iTween.Hash("from",1, "to",0, "time",fadeTime, "onupdate",(System.Action<float>)((newValue) => {
						if(bUIItem != null)
						{
							uiBuff.SetBuffUIAlpha(newValue);
						}
					}), 
					               "oncomplete", (System.Action<object>)((newValue) => {
						if(bUIItem != null)
						{
							uiBuff.SetBuffUIVisible(false);
						}
					}
					)));						
				}

			}
		}
		
		float skillDurationTime = target.user.GetSkillValue(Skill.SkillType.BuffPowerUp, 0, null);
		m_duringTime += m_duringTime * skillDurationTime;

		// A unit in a bush starts its fade from 0.5.
		if(target.bush != null)
		{
			target.alpha = 0.5f;
		}
		
		// The tween is named "transparentValue" so Scan can stop it. alpha is set to the final
		// value at once, while the tween animates the visuals.
		iTween.ValueTo(target.gameObject, iTween.Hash("name","transparentValue", "from",target.alpha, "to",transparentParam, "time",fadeTime, "onupdate","OnAlphaUpdate"));
		SoundManager.GetSingleton().PlayShot("snd_inv_posion");
		target.alpha = transparentParam;
		
		float mySpeedUpTime = target.user.GetSkillValue(Skill.SkillType.TransparentMySpeedUp, 0, null);
		
		if(mySpeedUpTime > 0f)
		{
			// The reserved speed buffs reuse the extended invisibility duration; TransparentFast
			// takes its ratio from the skill value.
			Buff mySpeedUpBuff = new Buff(target, Buff.BuffType.TransparentFast);
			mySpeedUpBuff.m_param = mySpeedUpTime;
			mySpeedUpBuff.m_duringTime = m_duringTime;
			target.ReserveBuff(mySpeedUpBuff);
		}
		
		float skillMySpeedUp = target.user.GetSkillValuePer(Skill.SkillType.TransparentStrikerSpeedUp, 0, null);
		if(skillMySpeedUp > 0f)
		{
			Buff mySpeedUpBuff = new Buff(target, Buff.BuffType.Acceleration);
			mySpeedUpBuff.m_duringTime = m_duringTime;
			target.ReserveBuff(mySpeedUpBuff);
		}
	}

	void ChangeTagger(Unit unit, bool isNotMe)
	{
		unit.scoreUp = true;
		
	}

	void SPPlus(Unit unit, float value)
	{
		unit.OffsetSp(value);
	}

	void HPPlus(Unit unit, float value)
	{
		unit.OffsetHp(value);
	}

	/// <summary>
	/// For damage, each other live unit is checked for DefenceDebuff, which makes it skip, and for
	/// its own HPReduceDefence. Positive values skip both checks. Every unit whose HP ends at or
	/// below 0 adds one to the caster's killCount.
	/// </summary>
	void HPPlusAll(Unit unit, float value)
	{
		foreach(GameObject goTemp in unit.sceneMaker.units)
		{
			Unit target = goTemp.GetComponent<Unit>();
			if(unit != target && target.isDead == false)
			{
				float targetValue = value;
				if(value < 0)
				{
					if(target.user.ReadyItemActive(ReadyItem.ItemType.DefenceDebuff) == true)
					{
						continue;
					}

					float minusSkillValue = target.user.GetSkillValue(Skill.SkillType.HPReduceDefence, 0, null);
					// Each target's own defence reduces its share only. Example: -20 with a 0.5
					// defence gives -10 for that target, and the next target starts from -20 again.
					targetValue = value - (value * minusSkillValue);
				}

				target.OffsetHp(targetValue);
				if(target.GetHp() <= 0)
				{
					unit.killCount++;
				}
				target.AddBuff(Clone());
			}
		}
	}
	
	/// <summary>
	/// Same flow as HPPlusAll with SP, except that dead units are not skipped and no kills are
	/// counted.
	/// </summary>
	void SPPlusAll(Unit unit, float value)
	{
		foreach(GameObject goTemp in unit.sceneMaker.units)
		{
			Unit target = goTemp.GetComponent<Unit>();
			if(unit != target)
			{
				float targetValue = value;
				if(value < 0)
				{
					if(target.user.ReadyItemActive(ReadyItem.ItemType.DefenceDebuff) == true)
					{
						continue;
					}

					float minusSkillValue = target.user.GetSkillValue(Skill.SkillType.SPReduceDefence, 0, null);
					// As in HPPlusAll, each target's defence reduces its own share only.
					targetValue = value - (value * minusSkillValue);
				}

				target.OffsetSp(targetValue);
				target.AddBuff(Clone());
			}
		}
	}

	void Scan(Unit unit)
	{
		// The sound plays for every caster, but only a scan by the local user's unit reveals
		// anything.
		SoundManager.GetSingleton().PlayShot("snd_detect");
		
		if(UserManager.GetInst().myUser != unit.user)
		{
			return;
		}
		
		foreach(GameObject goTemp in unit.sceneMaker.units)
		{
			Unit target = goTemp.GetComponent<Unit>();
			if(target != unit && target.isDead == false)
			{
				// Shows every other live unit; transparent ones have their fade tween stopped and
				// are held at alpha 0.5 until End hides them again.
				target.SetVisible(true);
				if(target.IsOnTransparent() == true)
				{
					iTween.StopByName(target.gameObject,"transparentValue");
					target.OnAlphaUpdate(0.5f);
					target.alpha = 0.5f;
				}
			}
		}
		
		BushManager.GetInst().SetVisibleAllHideObj(unit, true);
	}

	/// <summary>
	/// The near variant needs a unit whose user is MapManager's tagger, because it centres the ring
	/// on that unit's netPos. The far variant picks any point within the map's width and height.
	/// </summary>
	void Teleport(Unit unit, bool isArrowWay)
	{
		tk2dTileMap tile = MapManager.GetInst().tileMap;
		int mapWidth = tile.width;
		int mapHeight = tile.height;
		float gapWidth = 0.82f;
		float gapHeight = 0.3f;
		
		Unit playerUnit = null;
		// This finds the unit belonging to the map's tagger. Near teleport lands on a ring of
		// radius 4 × 0.82 around that unit.
		foreach(GameObject goTemp in unit.sceneMaker.units)
		{
			Unit target = goTemp.GetComponent<Unit>();
			if(MapManager.GetInst().tagger == target.user)
			{
				playerUnit = target;
				break;
			}
		}
		
		// The loop keeps picking random points until one snaps to a tile that exists and isn't on
		// a wall. On a map with no valid tile it never returns.
		while(true)
		{
			int i = 0;
			int j = 0;
			float posy = 0f;
			float posx = 0f;
			
			if(isArrowWay == true)
			{
				Vector3 dir = Vector3.up;
				dir = Quaternion.AngleAxis(Chemi.Random.Range(0, 360), Vector3.forward) * dir;
				float r = gapWidth * 4f;

				Vector3 posResult = playerUnit.netPos + (dir * r);
				posx = posResult.x;
				posy = posResult.y;
			}
			else
			{
				posx = Chemi.Random.Range(0f, (mapWidth - 1) * gapWidth);
				posy = Chemi.Random.Range(0f, (mapHeight - 1) * gapHeight);
			}
			
			// Snaps the point to an isometric tile; odd rows shift by half a tile. For example, i
			// = 3 and j = 5 give x = 3 × 0.82 + 0.41 = 2.87 and y = 1.5 + Z_OFFSET.
			MapManager.GetInst().GetIsoTilePos(new Vector3(posx, posy, 0f), out i, out j);
			float randomValue = 0f;
			if(j % 2 != 0)
			{
				randomValue = gapWidth / 2;
			}
			posx = (float)i * gapWidth + randomValue;
			posy = (float)j * gapHeight + MapManager.Z_OFFSET;
			
			
			// A tile counts only if layer 0 has a tile and the block layer is not a wall.
			if(tile.GetTile(i,j,0) != -1 && tile.GetTile(i,j,MapManager.BLOCK_LAYER) != MapManager.GetInst().wallId)
			{
				unit.SetPosition(new Vector3(posx, posy, 0f));
				break;
			}
		}
	}
}
