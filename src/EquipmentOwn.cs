/*
 * A player's owned equipment with its level; skill values use the same level interpolation and
 * hundredths rounding as CharacterOwn, and the new badge flag persists in PlayerPrefs per
 * equipment id.
 */
using UnityEngine;

public class EquipmentOwn
{
	private Equipment _equip;
	private string _id;
	private int _level;

	public EquipmentOwn(Equipment equip, int level)
	{
		_level = level;
		_equip = equip;
        
	}

	public Equipment GetEquip()
	{
		return _equip;
	}

	public int GetLevel()
	{
		return _level;
	}

	public void SetLevel(int level)
	{
		_level = level;
	}

	public string GetId()
	{
		return _id;
	}

	public void SetId(string id)
	{
		_id = id;
	}

	public int GetMaxLevel()
	{
        return ExpTable.GetInst().GetEquipMaxLevel(_equip.GetClass());
	}

	public int GetSkillShowValue(int skillIdx, Skill.SkillType eSkillType)
	{
		Skill skillInfo = _equip.GetSkillInfo(eSkillType);
		float fSvMin = skillInfo.GetShowValueMin(skillIdx);
		float fSvMax = skillInfo.GetShowValueMax(skillIdx);
		// Max(2, …) keeps the divisor at least 1, so at level 1 the value is the show minimum.
		float fLvSvValue = (fSvMax - fSvMin) / (Mathf.Max(2, GetMaxLevel())-1);
		float fShowValue = fSvMin + (_level - 1) * fLvSvValue;

		return (int) fShowValue;
	}

	public float GetSkillValue(Skill.SkillType eSkillType, int skillIdx)
	{
		float baseValue = 0.0f;

		Skill skillInfo = _equip.GetSkillInfo(eSkillType);

		if(skillInfo != null)
		{
            baseValue += skillInfo.GetAddValue(skillIdx) * GetSkillShowValue(skillIdx, eSkillType);
		}
		
		float sec = baseValue * 100;

		if (sec - (int)sec > 0.999f)
			baseValue = Mathf.Ceil(sec) / 100;
		
		return baseValue;
	}

	public void SetNewBadge(bool isNew)
	{
		// The key includes the id, so SetId must be called before the badge is read or written;
		// Save writes it out at once.
		PlayerPrefs.SetInt("Equip(isNew):" + GetId(), (isNew==true) ? 1 : 0);
		PlayerPrefs.Save();
	}
	
	public bool IsNewBadge()
	{
		// A key never written reads as 0, so new equipment has no badge until SetNewBadge(true).
		return (PlayerPrefs.GetInt("Equip(isNew):" + GetId(), 0) != 0) ? true : false;
	}

	public float GetFirstSkillValue(int idx)
	{ 
		// Needs at least one skill, since GetFirstSkill returns null otherwise.
		return GetSkillValue(_equip.GetFirstSkill().GetSkillType(), idx);
	}

	public int GetFirstSkillValueCount()
	{
		return _equip.GetFirstSkill().GetValueCount();
	}

	public int GetUpgradePrice()
	{
        return ExpTable.GetInst().GetEquipUpgradeGold(GetEquip().GetClass(), _level);
	}
}
