/*
 * A player's owned pet with its level; skill values are interpolated by level between the skill's
 * show minimum and maximum, and the sell price adds upgrade costs to the pet's gold price.
 */
using UnityEngine;

public class PetOwn 
{
	private Pet _pet;
	private string _id;
	private int _level;

	public PetOwn(Pet pet, int level)
	{
		_level = level;
		_pet = pet;
	}

	public Pet GetPet()
	{
		return _pet;
	}

	public int GetLevel()
	{
		return _level;
	}

	public string GetId()
	{
		return _id;
	}

	public void SetId(string id)
	{
		_id = id;
	}

	public void SetLevel(int level)
	{
		_level = level;
	}
	
	public int GetSkillShowValue(int skillIdx, Skill.SkillType eSkillType)
	{
		Skill skillInfo = _pet.GetSkillInfo(eSkillType);
		float fSvMin = skillInfo.GetShowValueMin(skillIdx);
		float fSvMax = skillInfo.GetShowValueMax(skillIdx);
		// For min 10, max 100 and max level 10, level 4 gives 10 + 3 * 10 = 40, truncated to int.
		float fLvSvValue = (fSvMax - fSvMin) / (Mathf.Max(2, GetMaxLevel())-1);
		float fShowValue = fSvMin + (_level - 1) * fLvSvValue;

		return (int)fShowValue;
	}

	public int GetMaxLevel()
	{
		int maxLevel = ExpTable.GetInst().GetPetMaxLevel(_pet.GetId());
		return maxLevel;
	}


	public float GetSkillValue(Skill.SkillType eSkillType, int skillIdx)
	{
		float baseValue = 0.0f;

		Skill skillInfo = _pet.GetSkillInfo(eSkillType);

		if(skillInfo != null)
		{
			baseValue += skillInfo.GetAddValue(skillIdx) * GetSkillShowValue(skillIdx, eSkillType);
		}
		
		float sec = baseValue * 100;

		if (sec - (int)sec > 0.999f)
			baseValue = Mathf.Ceil(sec) / 100;
		
		return baseValue;
	}

	public int GetSellPrice()
	{
		int total_gold = GetPet().GetGoldPrice();
		// Adds the upgrade gold for each level below the current one; a level 1 pet sells for its
		// gold price alone, and level 3 adds levels 1 and 2.
		for(int i=1; i<_level; ++i)
		{
			total_gold += ExpTable.GetInst().GetPetUpgradeGold(GetPet().GetId(), i);
		}
		return total_gold;
	}
}
