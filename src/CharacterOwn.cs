/*
 * A player's owned copy of a Character with its level and experience; SetLevel and SetExp keep the
 * previous values in beforeLevel and beforeExp. Skill values are interpolated by level between the
 * skill's show minimum and maximum, and prices combine grade data from CharManager with per-level
 * experience from ExpTable.
 */
using UnityEngine;

public class CharacterOwn
{
	private Character _character;
	private string _id;
	private int _level;
	private int _exp;
	private int _limitBreak;


	public int beforeExp;
	public int beforeLevel;
	// How many of this character the player holds, as the server counts them; 1 means newly owned.
	public int count;

	public CharacterOwn(Character character, int level, int exp)
    {
		_character = character;
		_level = level;
		_exp = exp;

		beforeLevel = level;
		beforeExp = exp;
    }

	
	public void SetId(string id)
	{
		_id = id;
	}

	public string GetId()
	{
		return _id;
	}

	public void SetLevel(int iLv)
	{
		beforeLevel = _level;
		_level = iLv;
	}

	public int LimitBreak
	{
		get
		{
			return _limitBreak;
		}
		set
		{
			_limitBreak = value;
		}
	}

	public void SetExp(int iEx)
	{
		beforeExp = _exp;
		_exp = iEx;
	}

	public int GetExp()
	{
		return _exp;
	}

	public int GetLevel()
	{
		return _level;
	}

	public int GetMaxLevel()
	{
		// Comes from the class's grade data, not from the Character's own max level.
		int maxLv = CharManager.GetInst().GetCharGradeData(GetChar().GetClass()).maxLevel;
		return maxLv;
	}

	public int GetMaxExp()
	{
		int maxExp = ExpTable.GetInst().GetCharLevelMaxExp(_character.GetClass(), _level);
		return maxExp;
	}

	public float GetExpRate(int in_exp, int lv)
	{
		int currLevelMaxExp = ExpTable.GetInst().GetCharLevelMaxExp(_character.GetClass(), lv);
		// For example, 50 exp against a level maximum of 200 gives 0.25; results are clamped to
		// 0..1.
		return Mathf.Clamp01((float)in_exp / (float)currLevelMaxExp);
	}

	public Character GetChar()
	{
		return _character;
	}

	public int GetSkillShowValue(int idx, Skill.SkillType eSkillType)
	{
		// Unlike GetSkillValue this does not check for null, so the skill type must exist on the
		// character.
		Skill skillInfo = _character.GetSkillInfo(eSkillType);
		float fSvMin = skillInfo.GetShowValueMin(idx);
		float fSvMax = skillInfo.GetShowValueMax(idx);
		// Max(2, …) keeps the divisor at least 1. Example: min 10, max 100, max level 10 gives a
		// step of 10, so level 4 shows 40; the result is truncated to int.
		float fLvSvValue = (fSvMax - fSvMin) / (Mathf.Max(2, GetMaxLevel())-1);
		float fShowValue = fSvMin + (_level - 1) * fLvSvValue;

		return (int)fShowValue;
	}

	public float GetSkillValue(Skill.SkillType eSkillType, int skillIdx)
	{
		float baseValue = 0.0f;

		Skill skillInfo = _character.GetSkillInfo(eSkillType);

		if(skillInfo != null)
		{
			baseValue += skillInfo.GetAddValue(skillIdx) * GetSkillShowValue(skillIdx, eSkillType);
		}
		
		float sec = baseValue * 100;

		// Absorbs float error: a product of 0.289995 gives 28.9995, whose fraction exceeds 0.999,
		// so it becomes 29 / 100 = 0.29.
		if (sec - (int)sec > 0.999f)
			baseValue = Mathf.Ceil(sec) / 100;
		
		return baseValue;
	}

	
	public int GetUpgradePrice()
	{
		Character character = GetChar();

		if(! character.IsMaterial())
		{
			int base_price = CharManager.GetInst().GetCharGradeData(character.GetClass()).upgradeGoldPerExp;
			int sum = 0;

			float ratio = 0.08f;
			for(int i= 1; i <= _level-1; ++i)
			{
				int lv_price = ExpTable.GetInst().GetCharLevelMaxExp(character.GetClass(), i);
				sum += lv_price;
			}
			// sum is the total experience earned: the maximum exp of every finished level plus the
			// current level's exp.
			sum += _exp;

			// Example: base 100, level 3 with level maxima 100 and 200 and 50 exp gives sum 350
			// and (100 + 28) * 4 = 512.
			return (base_price + (int)(sum * ratio)) * 4;
		}

		return CharManager.GetInst().GetMaterialGradeData(character.GetClass()).upgradeGold;
	}

	public int GetSellPrice()
	{
		Character character = GetChar();
		if(! character.IsMaterial())
		{
			int base_price = CharManager.GetInst().GetCharGradeData(character.GetClass()).sellGold;
			int sum = 0;

			float ratio = 0.05f;
			for(int i= 1; i <= _level-1; ++i)
			{
				int lv_price = ExpTable.GetInst().GetCharLevelMaxExp(character.GetClass(), i);
				sum += lv_price;
			}
			sum += _exp;

			// With the same numbers, 100 + 30 + (int)17.5 = 147.
			return base_price + (int)(base_price * 0.1f*_level) + (int)(sum * ratio);
		}

		return CharManager.GetInst().GetMaterialGradeData(character.GetClass()).sellGold;
	}
}
