/*
 * Shows one equipment's effect badge as three tk2d sprites. RefreshEffect picks the sprites from
 * an Equipment's effect target, class and image id, while SetVisible and SetAlpha switch and fade
 * all three together. The three sprite fields are public and must be assigned before any of these
 * calls.
 */
using UnityEngine;

public class game_equipEffect : MonoBehaviour 
{
	// =================================================================================
	// Unity Function Area
	// =================================================================================
	
	private void Start() 
	{
		Init();
	}

  //=========================================================================
	// 초기화
	//=========================================================================
	private void Init()
	{
		m_bComplete = false;
	}

	//=========================================================================
	// 세팅된 값으로 연출
	//=========================================================================
	public void RefreshEffect(Equipment equip)
	{
		// The target sprite changes only for SELF or ENEMY; any other target value keeps whatever
		// sprite an earlier call set.
		if( equip.GetEffectTarget() == (int)EFFECT_TARGET.SELF )
		{
        m_spEquipEffectTarget.SetSprite ("game_effect_self");
    }
        else if (equip.GetEffectTarget() == (int)EFFECT_TARGET.ENEMY)
        {
            m_spEquipEffectTarget.SetSprite("game_effect_enemy");
		}
		// Sprite names are built by appending the number, so class 3 selects equipment_grade_3 and
		// image id 12 selects equipment_item_12.
		m_spEquipGrade.SetSprite("equipment_grade_" + equip.GetClass());
		m_spEquipImg.SetSprite("equipment_item_" + equip.GetImgId());
	}

	//=========================================================================
	// 보이기/안보이기 설정
	//=========================================================================
	public void SetVisible(bool bVisible) 
	{
        // Only the renderers are switched, so the sprites keep their names and colors while
        // hidden.
        m_spEquipEffectTarget.GetComponent<Renderer>().enabled = bVisible;
        m_spEquipGrade.GetComponent<Renderer>().enabled = bVisible;
        m_spEquipImg.GetComponent<Renderer>().enabled = bVisible;
	}

	//=========================================================================
	// Alpha값 설정
	//=========================================================================
	public void SetAlpha(float fAlpha)
	{
		// White RGB leaves each sprite's own colors as they are and changes only opacity; 0 is
		// fully transparent and 1 fully opaque.
		Color color = new Color(1f, 1f, 1f, fAlpha);
		m_spEquipEffectTarget.color = color;
		m_spEquipGrade.color = color;
		m_spEquipImg.color = color;
	}

	// 상대 아군 표시 세이프 
    public tk2dSprite			m_spEquipEffectTarget = null;
    public tk2dSprite 			m_spEquipGrade = null;
    public tk2dSprite 			m_spEquipImg = null;

    public bool					m_bComplete = false;
}
