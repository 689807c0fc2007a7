/*
 * Holds one match participant's profile, owned character, equipment, pet, ready items and in-game
 * Unit, filled from JSON by SetBriefInfo and SetUserShare. Skill values are summed over character,
 * equipment and pet. With showEquip set, equipment that contributes is also shown on the unit or
 * its target. GameEndSetReward updates the win streak and total score in PlayerManager, but only
 * for the local user outside the tutorial.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Net.Json;

public class User
{
	public string name;
	public string id;
	public int level;
	public bool isReady;
	public int index;
	public float playTime;
	public string country;
	public CharacterOwn charOwn;
	public List<EquipmentOwn> equipList;
	public PetOwn petOwn;
	public int rank;
	public List<ReadyItem> readyItemList;
	public Unit unit;
	public bool isLeave;
	// The player's server id: the match server's "srl", the login's "srl" for the own user.
	public string m_srl;
	public bool isAI;
	public bool m_isOnline;
	public bool auth;
	public bool _bAutoIdleState;
	
	public User()
	{
		isLeave = false;
		isReady = false;
		rank = 1;
		equipList = new List<EquipmentOwn>();
		readyItemList = new List<ReadyItem>();
	}
	
	public void SetUserShare(JsonObjectCollection data)
	{
		readyItemList.Clear();
		// When itemCsvIds is null, the list stays empty after the Clear above.
		if( data["itemCsvIds"] != null )
		{
			JsonArrayCollection itemIds = (JsonArrayCollection)data["itemCsvIds"];
			foreach(JsonObject itemId in itemIds)
			{
				int readyItemId = int.Parse(itemId.GetValue().ToString());
				ReadyItem item = ReadyItemManager.GetInst().GetReadyItem(readyItemId);
				readyItemList.Add(item);
			}
		}
	}
	
	public void SetBriefInfo(JsonObjectCollection data)
	{
		id = data["_id"].GetValue().ToString();
		level = int.Parse(data["_level"].GetValue().ToString());
		country = data["country"].GetValue().ToString();
		
		JsonObjectCollection charInfo = (JsonObjectCollection)data["charInfo"];
		int charId = int.Parse(charInfo["charId"].GetValue().ToString());
		// An id unknown to CharManager falls back to character id 100 before charOwn is built.
		if( CharManager.GetInst().GetCharInfo(charId) == null )
		{
			charId = 100;
		}
		int charLevel = int.Parse(charInfo["level"].GetValue().ToString());
		charOwn = new CharacterOwn(CharManager.GetInst().GetCharInfo(charId), charLevel, 0);
		// Called for its side effect of loading and caching this character's prefab in
		// CharManager. The returned object is discarded.
		CharManager.GetInst().GetCharObj(CharManager.GetInst().GetCharInfo(charId).GetName());
		
		equipList.Clear();
		JsonArrayCollection equipArray = (JsonArrayCollection)data["equipList"];
		foreach(JsonObject equipObj in equipArray)
		{
			JsonObjectCollection equipInfo = (JsonObjectCollection)equipObj;
			int equipId = int.Parse(equipInfo["equipId"].GetValue().ToString());
			int equipLevel = int.Parse(equipInfo["level"].GetValue().ToString());
			// An equipment id missing from EquipManager throws here, since GetEquipInfo indexes
			// its map directly.
			EquipmentOwn equip = new EquipmentOwn(EquipManager.GetInst().GetEquipInfo(equipId), equipLevel);
			equipList.Add(equip);
		}
		
		JsonObjectCollection petInfo = (JsonObjectCollection)data["petInfo"];
		if( petInfo != null && petInfo.GetValue() != null )
		{
			int petId = int.Parse(petInfo["petId"].GetValue().ToString());
			int petLevel = int.Parse(petInfo["level"].GetValue().ToString());
			petOwn = new PetOwn(PetManager.GetInst().GetPetInfo(petId), petLevel);
		}
	}
	
	public float GetSkillValuePer(Skill.SkillType type, int index, Unit target)
	{
		// The index-0 value acts as a trigger chance in hundredths: 0.25 passes when randVal is at
		// most 25. The check uses showEquip false, so nothing is shown unless the roll succeeds.
		// After a success, indices 0 and 1 are recomputed with showEquip true.
		int randVal = Chemi.Random.Range(1, 100);
		if( randVal <= GetSkillValue(type, 0, target, false) * 100f )
		{
			if( index == 0 || index == 1 )
				return GetSkillValue(type, index, target, true);
			
			return GetSkillValue(type, index, target, false);
		}
		
		return 0f;
	}
	
	public float GetSkillValue(Skill.SkillType type, int index, Unit target)
	{
		if( index == 0 )
			return GetSkillValue(type, index, target, true);
		
		return GetSkillValue(type, index, target, false);
	}
	
	public float GetSkillValue(Skill.SkillType type, int index, Unit target, bool showEquip)
	{
		float total = 0f;
		float charValue = charOwn.GetSkillValue(type, index);
		total += charValue;
		
		foreach(EquipmentOwn equip in equipList)
		{
			float equipValue = equip.GetSkillValue(type, index);
			// Equipment targeting SELF is shown on this user's unit and, for the local user, also
			// explained in its scene. Equipment targeting ENEMY is shown on the target when one is
			// given. The value is added to the total either way.
			if( equipValue > 0f && showEquip )
			{
				if( equip.GetEquip().GetEffectTarget() == (int)EFFECT_TARGET.SELF )
				{
					unit.AddEquipShow(equip.GetEquip());
					if( this == UserManager.GetInst().myUser )
					{
						unit.sceneMaker.AddEquipExplain(equip);
					}
				}
				else if( equip.GetEquip().GetEffectTarget() == (int)EFFECT_TARGET.ENEMY && target != null )
				{
					target.AddEquipShow(equip.GetEquip());
				}
			}
			total += equipValue;
		}
		
		if( petOwn != null )
		{
			float petValue = petOwn.GetSkillValue(type, index);
			total += petValue;
		}
		
		return total;
	}
	
	public bool ReadyItemActive(ReadyItem.ItemType type)
	{
		foreach(ReadyItem item in readyItemList)
		{
			if( item.GetItemType() == type )
			{
				item.Active(unit);
				if( this == UserManager.GetInst().myUser )
				{
					unit.sceneMaker.AddEquipExplain(item);
				}
				// Returning right after Remove keeps the foreach from advancing over the changed
				// list. Only the first item of the type is used and consumed.
				readyItemList.Remove(item);
				return true;
			}
		}
		
		return false;
	}
	
	public void GameEndSetReward(int gameRank, out int rewardGold, out int score, out int winStreakBonus)
	{
		rewardGold = 0;
		score = 0;
		winStreakBonus = 1;
		
		// Any other user, or the tutorial, returns early with reward 0, score 0 and winStreakBonus
		// 1.
		if( this != UserManager.GetInst().myUser || Tutorial.GetInst().IsEnable() )
			return;
		
		// A win extends the streak and the max; any other rank saves the streak in revivalCnt
		// and resets it.
		if( gameRank == 1 )
		{
			PlayerManager.GetInst().RepeatCount++;
			if( PlayerManager.GetInst().BestRepeatCount < PlayerManager.GetInst().RepeatCount )
			{
				PlayerManager.GetInst().BestRepeatCount = PlayerManager.GetInst().RepeatCount;
			}
		}
		else
		{
			PlayerManager.GetInst().revivalCnt = PlayerManager.GetInst().RepeatCount;
			PlayerManager.GetInst().RepeatCount = 0;
		}
		
		playTime = Time.realtimeSinceStartup - MatchServer.GetInst().gameStartTime;
		
		int rankPoint = ExpTable.GetInst().GetRankRankPoint(gameRank);
		int hpPoint = (int)unit.GetHp();
		int killCnt = unit.killCount;
		int spPoint = unit.GetAcquireSp();
		int winStreak = PlayerManager.GetInst().RepeatCount;
		// Uses the streak after this game's update, so a loss gives a bonus of 0 and a third
		// straight win gives 1500.
		winStreakBonus = winStreak * 500;
		
		// For example, 300 rank points, 50 HP, 2 kills, 30 SP and a 3-win streak give 300 + 50 +
		// 200 + 30 + 1500 = 2080.
		int totalScore = rankPoint + hpPoint + killCnt * 100 + spPoint + winStreakBonus;
		score = totalScore;
		PlayerManager.GetInst().OffsetTotalScore(score);
	}
}
