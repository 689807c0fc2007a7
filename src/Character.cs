/*
 * Catalog entry for a character: the constructor resolves each skill id through SkillManager into
 * a map keyed by skill type, and a null skill list marks the character as a material. Display name
 * and voice text come from LanguageManager by id.
 */
using UnityEngine;
using System.Collections.Generic;

public class Character
{
	private int _id;
	private int _imgId;
	private string _name;
	private string _resName;
	private string _extraName;
	private int _clazz;
	private int _maxSlot;
	private int _maxLevel;
	private bool _isMaterial;
	private float _priceApple;
	private float _priceGoogle;

	private Dictionary<Skill.SkillType, Skill> _skillMap;

	public Character(int targetID, int targetImgID, string cName, string resName, string extraName, int targetClass, int targetMaxSlot, int targetMaxLevel, int[] skillIdList, float priceGoogle, float priceApple)
	{
		_skillMap = new Dictionary<Skill.SkillType, Skill>();

		_id = targetID;
		_imgId = targetImgID;
		_name = cName;
		_resName = resName;
		_extraName = extraName;
		_maxLevel = targetMaxLevel;
		_clazz = targetClass;
		_maxSlot = targetMaxSlot;
		_isMaterial = false;
		_priceApple = priceApple;
		_priceGoogle = priceGoogle;

		if(skillIdList != null)
		{
			for(int i=0; i<skillIdList.Length; ++i)
			{
				Skill skillInfo = SkillManager.GetInst().GetSkill(skillIdList[i]);
				// A later id with the same skill type replaces the earlier one, so each type holds
				// one skill.
				_skillMap[skillInfo.GetSkillType()] = skillInfo;
			}
		}
		else
		{
			// Only a null list marks a material; an empty array gives a regular character with no
			// skills.
			_isMaterial = true;
		}
	}

	public int GetId()
	{
		return _id;
	}

	public float GetPriceByApple()
	{
		return _priceApple;
	}

	public float GetPriceByGoogle()
	{
		return _priceGoogle;
	}

	public string GetName()
	{
		return _name;
	}

	public string GetShowName()
	{
		// For id 12 the key is "CHARNAME_12".
		return LanguageManager.GetInst().GetText("CHARNAME_" + _id);
	}

	public int GetMaxLevel()
	{
		return _maxLevel;
	}

	public int GetMaxSlot()
	{
		return _maxSlot;
	}

	public int GetClass()
	{
		return _clazz;
	}

	public string GetExplain()
	{
		return LanguageManager.GetInst().GetText("CHARVOICE_" + _id);
	}

	public bool IsMaterial()
	{
		return _isMaterial;
	}

	public Dictionary<Skill.SkillType, Skill> GetSkillMap()
	{
		return _skillMap;
	}

	public Skill GetSkillInfo(Skill.SkillType eSkillType)
	{
		// Returns null when the character has no skill of that type.
		if(_skillMap.ContainsKey(eSkillType))
		{
			return _skillMap[eSkillType];
		}

		return null;
	}
}
