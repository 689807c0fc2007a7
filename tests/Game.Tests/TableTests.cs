using System.Collections.Generic;
using Xunit;

// The engine stand-in is one process-wide state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class TableTests
{
	[Fact]
	public void ConstManagerReadsValuesAndThrowsOnUnknownKey()
	{
		Assert.Equal(1000, ConstManager.GetInst().GetConstValue("CHARACTER_GACHA_GOLD"));
		Assert.Throws<KeyNotFoundException>(() => ConstManager.GetInst().GetConstValue("NO_SUCH_KEY"));
	}

	[Fact]
	public void ExpTableLoadsEveryTable()
	{
		ExpTable table = ExpTable.GetInst();
		Assert.Equal(300, table.GetRankRankPoint(1));
		Assert.Equal(100, table.GetPlayerExp(1));
		Assert.Equal(10, table.GetPlayerMaxLevel());
		Assert.Equal(5, table.GetEquipMaxLevel(SubUtil.Grade2Num("A")));
		Assert.Equal(5, table.GetPetMaxLevel(1));
		Assert.True(table.GetCharLevelMaxExp(SubUtil.Grade2Num("C"), 1) > 0);
		// The first count at or above the one asked for gives its minutes, in seconds.
		Assert.Equal(60, table.GetTimeRewardTime(0));
	}

	[Fact]
	public void SkillManagerJoinsSkillsToTheirEffects()
	{
		Skill skill = SkillManager.GetInst().GetSkill(7);
		Assert.Equal(Skill.SkillType.NetAttackMySpeedUp, skill.GetSkillType());
		Assert.Equal(2, skill.GetValueCount());
		Assert.Equal(0.1f, skill.GetBaseValue(1));
		Assert.Equal(10, skill.GetShowValueMin(1));
	}

	[Fact]
	public void ShopAndLeagueTablesLoad()
	{
		ShopManager.Shop_BaseItem item = ShopManager.GetInst().GetShopItemData()[1];
		Assert.Equal(0.99f, item.BuyResourceCnt);
		Assert.Equal("Gem x100", item.Name);
		Assert.Equal(1, LeagueManager.GetInst().GetLeagueData(1).NEEDHEART);
	}
}
