/*
 * Exercises the equipment and pet scenes. Each test shapes the web API's record, opens a scene
 * through Open, acts through public handlers or OnClick messages, and waits with Stage.Until for
 * the server's answers. Results are checked in three places: the widgets, the client's
 * PlayerManager and Stage.Web.Record. Some tests stop the web server to see errors shown and back
 * still working. They start it again in a finally block, so later tests have a server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Servers;
using UnityEngine;
using Xunit;

// The equipment and pet scenes' jobs, opened after the first scene has logged in and the lobby is up.
// The record starts with e1 (equip 1, C), e2 (equip 2, B), e3 (equip 1, C), no pets, 3000 gold, 50 gems.
public class EquipPetTests
{
	public EquipPetTests()
	{
		// xUnit makes a new instance for each test, so every test starts from Stage.Reset.
		Stage.Reset();
	}

	static T Open<T>(string scene) where T : Component
	{
		// The lobby comes first, after the login, and then the named level. The result is the
		// scene's T, as Stage.Scene gives it.
		Stage.Lobby();
		Application.LoadLevel(scene);
		return Stage.Scene<T>(scene);
	}

	// A click comes in a later frame than the slot was made.
	static void Click(Component c)
	{
		// The message goes with the default options, which require a receiver.
		Engine.Frame();
		c.gameObject.SendMessage("OnClick");
	}

	static string Text(Transform t)
	{
		return t.GetComponent<UILabel>().text;
	}

	// The listed pieces, in the order of the player's list.
	static equip_equipSlot Slot(equip_sceneMaker equip, int i)
	{
		// With the starting record, indexes 0, 1 and 2 are e1, e2 and e3.
		return equip.m_equipSlotGrid.transform.GetChild(i).GetComponent<equip_equipSlot>();
	}

	static equip_equipSlot Equipped(equip_sceneMaker equip, int i)
	{
		// Index i is the slot number that mountEquips uses as its key.
		return equip.m_equippedSlotObj[i].GetComponent<equip_equipSlot>();
	}

	static string OkText(equip_sceneMaker equip)
	{
		// This is null while the dialog is hidden, so a test can wait on it.
		return equip.m_EquipUpOKDialog.activeSelf ? Text(equip.m_EquipUpOKDialog.transform.FindChild("result")) : null;
	}

	static Dictionary<int, string> Mounts()
	{
		// The mounts are copied under a lock on the record, so the test reads a snapshot rather
		// than the dictionary the web API works on.
		lock (Stage.Web.Record)
			return new Dictionary<int, string>(Stage.Web.Record.mountEquips);
	}

	/// <summary>
	/// e1 at level 3 is shown as +2, because the label is the level less one; at level 1, as for
	/// e3, it shows nothing. e2 has grade B and is drawn as equipment_grade_2.
	/// </summary>
	[Fact]
	public void OwnedEquipmentIsListedWithLevelsAndTheEquippedSlots()
	{
		Stage.Web.Record.equips[0].level = 3;
		Stage.Web.Record.mountEquips[1] = "e2";
		equip_sceneMaker equip = Open<equip_sceneMaker>("Equip");

		Assert.Equal(3, equip.m_equipSlotGrid.transform.childCount);
		Assert.Equal("3 / 30", equip.m_equipCntLabel.text);	// the capacity from the login
		Assert.Equal("+2", Text(Slot(equip, 0).transform.GetChild(0)));
		Assert.Equal("equipment_grade_2", Slot(equip, 1).GetComponent<UISprite>().spriteName);
		Assert.Equal("", Text(Slot(equip, 2).transform.GetChild(0)));
		// The equipped mark on the listed piece, and the piece in its equipped slot.
		Assert.False(Slot(equip, 0).transform.GetChild(1).gameObject.activeSelf);
		Assert.True(Slot(equip, 1).transform.GetChild(1).gameObject.activeSelf);
		Assert.Equal("equipment_slot_empty", Equipped(equip, 0).GetComponent<UISprite>().spriteName);
		Assert.Equal("equipment_grade_2", Equipped(equip, 1).GetComponent<UISprite>().spriteName);
		Assert.Equal("equipment_item_2", Equipped(equip, 1).transform.GetChild(4).GetComponent<UISprite>().spriteName);
	}

	[Fact]
	public void SlotClickOpensTheDialogAndSetupMountsIt()
	{
		Stage.Web.Record.mountEquips[0] = "e1";
		equip_sceneMaker equip = Open<equip_sceneMaker>("Equip");

		// Slot 2 is e3, the Leather Cap.
		Click(Slot(equip, 2));
		Assert.True(equip.m_EquipSetupDialog.activeSelf);
		Transform dialog = equip.m_EquipSetupDialog.transform.GetChild(1);
		Assert.Equal("Leather Cap", Text(dialog.GetChild(1)));
		Assert.Equal("장착하기", Text(dialog.GetChild(2).GetChild(1)));

		equip.OnEquipSetupBtnClick();
		Assert.True(equip.m_EquipSetupDialog2.activeSelf);
		equip.OnEquipedSlotClick(equip.m_equippedSlotObj[2]);
		Assert.False(equip.m_EquipSetupDialog2.activeSelf);
		// e3 is of e1's series, which leaves its slot.
		Assert.Equal("e3", PlayerManager.GetInst().GetEquiped(2).GetId());
		Assert.Null(PlayerManager.GetInst().GetEquiped(0));
		Assert.Equal("equipment_grade_1", Equipped(equip, 2).GetComponent<UISprite>().spriteName);

		// The equipped slot opens its piece, now to take it off.
		equip.OnEquipedSlotClick(equip.m_equippedSlotObj[2]);
		Assert.True(equip.m_EquipSetupDialog.activeSelf);
		Assert.Equal("장착해제", Text(dialog.GetChild(2).GetChild(1)));
		equip.OnCloseEquipSetDialog1();

		// Opening the upgrade dialog sends the changed mount first.
		equip.OnUpgradeBtnClick();
		// The server must end with one mount, e3 in slot 2, so the emptying of slot 0 was sent
		// too. After that the client no longer counts the mount as changed.
		Stage.Until(() => Mounts().Count == 1 && Mounts().GetValueOrDefault(2) == "e3");
		Stage.Until(() => !equip.m_EquipUpResultPanel.activeSelf);
		Assert.False(equip.IsChangedMount());
	}

	[Fact]
	public void SellingAddsTheGoldAndTakesThePieces()
	{
		// With e2 mounted, only e1 and e3 (both C) are chosen, for 200. The sale makes 3000 + 200
		// = 3200 on both sides and leaves e2 alone.
		Stage.Web.Record.mountEquips[0] = "e2";
		equip_sceneMaker equip = Open<equip_sceneMaker>("Equip");

		equip.OnEquipSellBtnClick();
		Click(Slot(equip, 0));
		Click(Slot(equip, 1));	// mounted: not for sale
		Click(Slot(equip, 2));
		Assert.Equal("200", equip.m_sellGoldLabel.text);
		Assert.Equal("equipment_status_selected", Slot(equip, 2).transform.GetChild(2).GetComponent<UISprite>().spriteName);
		equip.OnEquipSellLastBtnClick();
		Stage.Until(() => OkText(equip) != null);

		Assert.Equal("장비를 판매하여\n200 골드를 얻었습니다!", OkText(equip));
		Assert.Equal(3200, Stage.Web.Record.gold);
		Assert.Equal(3200, PlayerManager.GetInst().GetGold());
		Assert.Equal(new[] { "e2" }, PlayerManager.GetInst().GetEquipList().Select(e => e.GetId()));
		Assert.Equal(new[] { "e2" }, Stage.Web.Record.equips.Select(e => e.id));
		Assert.Equal(1, equip.m_equipSlotGrid.transform.childCount);
		Assert.False(equip.m_EquipSellDialog.activeSelf);
		Assert.Equal("0", equip.m_sellGoldLabel.text);
		// The status gold label is read after one more frame and is shown with a thousands
		// separator.
		Engine.Frame();
		Assert.Equal("3,200", Text(GameObject.Find("PlayerStatus").transform.FindChild("GoldLabel")));
	}

	[Fact]
	public void SellCancelDropsTheChoiceAndAnEmptyChoiceSellsNothing()
	{
		equip_sceneMaker equip = Open<equip_sceneMaker>("Equip");
		equip.OnEquipSellBtnClick();
		Click(Slot(equip, 0));
		equip.OnEquipSellCancelClick();
		Assert.False(equip.m_EquipSellDialog.activeSelf);
		Assert.False(Slot(equip, 0).transform.GetChild(2).gameObject.activeSelf);
		Assert.Equal("0", equip.m_sellGoldLabel.text);

		equip.OnEquipSellBtnClick();
		equip.OnEquipSellLastBtnClick();
		Engine.Run(0.3f);
		Assert.False(equip.m_EquipUpResultPanel.activeSelf);
		Assert.Equal(3, Stage.Web.Record.equips.Count);
		Assert.Equal(3000, Stage.Web.Record.gold);
	}

	// Chooses the target and the material in the upgrade dialog; the effect's tweens are made short.
	static void ChooseUpgrade(equip_sceneMaker equip, int target, int material)
	{
		equip.OnUpgradeBtnClick();
		Click(Slot(equip, target));
		Click(Slot(equip, material));
		// Child 6's fade and the dialog's own slide and fade each get 0.05 s.
		equip.m_EquipUpBefDialog.transform.GetChild(6).GetComponent<TweenAlpha>().duration = 0.05f;
		equip.m_EquipUpBefDialog.GetComponent<TweenPosition>().duration = 0.05f;
		equip.m_EquipUpBefDialog.GetComponent<TweenAlpha>().duration = 0.05f;
	}

	static string UpgradeResult(equip_sceneMaker equip)
	{
		Transform result = equip.m_EquipUpOKDialog.transform.FindChild("upgradeResult");
		// Both the dialog and its upgradeResult child must be showing. So an OK dialog with
		// another message, such as too little gold, gives null.
		return equip.m_EquipUpOKDialog.activeSelf && result.gameObject.activeSelf ? Text(result) : null;
	}

	[Fact]
	public void UpgradeShowsTheEffectThenTheResult()
	{
		Stage.Web.Random = new System.Random(1);	// draws 24: under any rate
		equip_sceneMaker equip = Open<equip_sceneMaker>("Equip");

		// e2 (B) with e1 (C): one grade apart.
		ChooseUpgrade(equip, 1, 0);
		// The one-grade gap gives a 70% rate at a cost of 200 gold. The draw of 24 is under 70, so
		// the upgrade succeeds.
		Assert.Equal("70%", equip.m_equipupRateLabel.text);
		Assert.Equal("200", equip.m_equipupGoldLabel.text);
		equip.OnClickEquipUpgrade();
		Assert.True(equip.m_EquipUpResultPanel.activeSelf);
		Stage.Until(() => UpgradeResult(equip) != null);

		Assert.Equal("강화 성공", UpgradeResult(equip));
		Transform before = equip.m_EquipUpBefDialog.transform;
		Assert.Contains(Enumerable.Range(0, before.childCount), i => before.GetChild(i).name == "eft_equipLight(Clone)");
		Assert.False(equip.m_EquipUpResultPanel.activeSelf);
		Assert.False(equip.m_EquipUpDialog.activeSelf);
		Transform skill = equip.m_EquipUpOKDialog.transform.FindChild("upgradeResult").GetChild(0);
		Assert.NotEqual(Text(skill.GetChild(0)), Text(skill.GetChild(1)));
		// e2 rises from level 1 to 2, and 200 gold is taken (3000 to 2800). e1 is used up, so slot
		// 0 is now e2 and shows +1.
		EquipmentOwn e2 = PlayerManager.GetInst().GetEquipList().Single(e => e.GetId() == "e2");
		Assert.Equal(2, e2.GetLevel());
		Assert.Equal(2800, PlayerManager.GetInst().GetGold());
		Assert.Equal(2800, Stage.Web.Record.gold);
		Assert.Equal(new[] { "e2", "e3" }, PlayerManager.GetInst().GetEquipList().Select(e => e.GetId()));
		Assert.Equal("+1", Text(Slot(equip, 0).transform.GetChild(0)));
		equip.OnOkPanelOkBtnClick();
		Assert.False(equip.m_EquipUpOKDialog.activeSelf);
	}

	[Fact]
	public void FailedUpgradeKeepsTheLevelAndTooLittleGoldIsRefused()
	{
		Stage.Web.Random = new System.Random(8);	// draws 90: over every rate
		Stage.Web.Record.gold = 150;
		equip_sceneMaker equip = Open<equip_sceneMaker>("Equip");

		ChooseUpgrade(equip, 0, 2);
		// Two C pieces give 90%, and the draw of 90 is not under it, so the upgrade fails. Even
		// so, 100 gold is taken (150 to 50) and the material is used up.
		Assert.Equal("90%", equip.m_equipupRateLabel.text);
		equip.OnClickEquipUpgrade();
		Stage.Until(() => UpgradeResult(equip) != null);
		Assert.Equal("강화 실패", UpgradeResult(equip));
		Assert.Equal(1, PlayerManager.GetInst().GetEquipList()[0].GetLevel());
		Assert.Equal(50, Stage.Web.Record.gold);
		Assert.Equal(2, PlayerManager.GetInst().GetEquipList().Count);
		equip.OnOkPanelOkBtnClick();

		// With the material gone, slot 1 is e2 and slot 0 is e1, the 200-gold pair, but only 50
		// gold is left. The upgrade is refused at once: no result panel opens, and after 0.3 s the
		// record has not changed.
		ChooseUpgrade(equip, 1, 0);
		equip.OnClickEquipUpgrade();
		Assert.Equal("골드가 부족합니다.", OkText(equip));
		Assert.False(equip.m_EquipUpResultPanel.activeSelf);
		Engine.Run(0.3f);
		Assert.Equal(2, Stage.Web.Record.equips.Count);
	}

	[Fact]
	public void BackSendsAChangedMountFirst()
	{
		Stage.Web.Record.mountEquips[1] = "e2";
		equip_sceneMaker equip = Open<equip_sceneMaker>("Equip");
		// Taking e2 off.
		equip.OnEquipedSlotClick(equip.m_equippedSlotObj[1]);
		equip.OnEquipSetupBtnClick();
		Assert.True(equip.IsChangedMount());
		// With the server unreachable the mount fails, and back works again.
		Stage.Web.Stop();
		try
		{
			equip.OnBack();
			Stage.Until(() => !equip.m_EquipUpResultPanel.activeSelf);
		}
		finally
		{
			Stage.Web.Start();
		}
		// Once the server is back, Escape leaves the scene, and the record then has no mounts. So
		// the take-off reached the server on the way out.
		Input.PressKey(KeyCode.Escape);
		Stage.Scene<slobby_sceneMaker>("SLobby");
		Assert.Empty(Mounts());

		// Unchanged, it goes straight back.
		Stage.Web.Record.mountEquips[0] = "e1";
		Application.LoadLevel("Equip");
		equip = Stage.Scene<equip_sceneMaker>("Equip");
		// The server's e1 in slot 0 was set behind the client, and it survives OnBack. So no mount
		// is sent when nothing has changed.
		equip.OnBack();
		Assert.False(equip.m_EquipUpResultPanel.activeSelf);
		Stage.Scene<slobby_sceneMaker>("SLobby");
		Assert.Equal("e1", Mounts()[0]);
	}

	// ---- pets: Chick (1: level 1, 1000 gold), Turtle (2: level 3, 30 gems), Owl (3: level 5, 50 gems) ----

	static pet_petSlot PetSlot(pet_sceneMaker pet, int i)
	{
		// Index i follows the pet table, whether the pet is owned or not: 0 Chick, 1 Turtle, 2
		// Owl.
		return pet.petGrid.transform.GetChild(i).GetComponent<pet_petSlot>();
	}

	static string Badge(pet_sceneMaker pet, int i)
	{
		// This is the sprite of the slot's equip child: pet_status_equiped for the mounted pet,
		// and pet_status_possession for any other owned one.
		return PetSlot(pet, i).transform.FindChild("equip").GetComponent<UISprite>().spriteName;
	}

	static string PetOkText(pet_sceneMaker pet)
	{
		return pet.okPanel.activeSelf ? Text(pet.okPanel.transform.GetChild(1).FindChild("noticeLabel")) : null;
	}

	[Fact]
	public void EveryPetIsListedAndSelectingShowsItsDetails()
	{
		// p1, a level-2 Turtle, is mounted and p2 is an Owl; the unowned Chick shows its gold
		// price.
		Stage.Web.Record.pets.Add(new OwnedItem { id = "p1", csvId = 2, level = 2 });
		Stage.Web.Record.pets.Add(new OwnedItem { id = "p2", csvId = 3 });
		Stage.Web.Record.mountPetId = "p1";
		pet_sceneMaker pet = Open<pet_sceneMaker>("Pet");

		Assert.Equal(3, pet.petGrid.transform.childCount);
		Assert.Equal("pet_status_locked_gold", PetSlot(pet, 0).transform.FindChild("price").GetComponent<UISprite>().spriteName);
		Assert.Equal("1000", Text(PetSlot(pet, 0).transform.FindChild("price").GetChild(0)));
		Assert.Equal("pet_status_equiped", Badge(pet, 1));
		Assert.Equal("2", Text(PetSlot(pet, 1).transform.FindChild("level")));
		Assert.Equal("pet_status_possession", Badge(pet, 2));
		// The mounted pet is shown first, with its next level's price.
		Assert.Equal("Turtle", pet.nameLabel.text);
		Assert.Equal("2,000", pet.priceLabel.text);
		Assert.True(pet.infoPanel.activeSelf);

		// Choosing the unowned Chick hides the info panel and offers to buy it for gold. The
		// Turtle keeps its mounted badge.
		Click(PetSlot(pet, 0));
		Assert.Equal("Chick", pet.nameLabel.text);
		Assert.Equal("A little chick.\nRaises your SP.", pet.descrLabel.text);
		Assert.Equal("1,000", pet.priceLabel.text);
		Assert.Equal("pet_buygold_btn", pet.upgradeButton.GetComponent<UIButton>().normalSprite);
		Assert.False(pet.infoPanel.activeSelf);
		Assert.Equal("pet_status_equiped", Badge(pet, 1));
		Assert.Equal("More SP", Text(pet.skillGrid.GetChild(0).FindChild("name")));
	}

	[Fact]
	public void BuyingChecksTheGoldAndTheBoughtPetIsMountedOnLeaving()
	{
		Stage.Web.Record.level = 3;	// the Turtle is sold for gold from level 3
		pet_sceneMaker pet = Open<pet_sceneMaker>("Pet");
		Click(PetSlot(pet, 0));
		// The waiting sprite shows until the answer comes. 1000 of the 3000 gold goes on both
		// sides, and the Chick is marked mounted at once with a level-up button.
		pet.UpgradeBtnClick();
		Assert.True(pet.settingSpr.activeSelf);
		Stage.Until(() => !pet.settingSpr.activeSelf);
		Assert.Equal(2000, Stage.Web.Record.gold);
		Assert.Equal(2000, PlayerManager.GetInst().GetGold());
		Assert.Equal(1, Stage.Web.Record.pets[0].csvId);
		Assert.Equal("pet_status_equiped", Badge(pet, 0));
		Assert.Equal("pet_lvup_btn", pet.upgradeButton.GetComponent<UIButton>().normalSprite);

		Click(PetSlot(pet, 1));
		// The Turtle's 3,000 is more than the 2000 left, so the OK panel refuses the purchase and
		// no waiting sprite shows.
		Assert.Equal("3,000", pet.priceLabel.text);
		pet.UpgradeBtnClick();
		Assert.Equal("골드가 부족합니다.", PetOkText(pet));
		Assert.False(pet.settingSpr.activeSelf);
		pet.OnOkPanelOkBtnClick();

		// The server has no mounted pet yet: the bought Chick is sent as the mount only on
		// leaving.
		Assert.Equal(string.Empty, Stage.Web.Record.mountPetId);
		// With the server unreachable the mount fails, and back works again.
		Stage.Web.Stop();
		try
		{
			pet.OnBack();
			Stage.Until(() => PetOkText(pet) != null);
		}
		finally
		{
			Stage.Web.Start();
		}
		pet.OnOkPanelOkBtnClick();
		// After the failed try and the restart, Escape leaves the scene, and the server then
		// mounts the one pet bought.
		Input.PressKey(KeyCode.Escape);
		Stage.Scene<slobby_sceneMaker>("SLobby");
		Assert.Equal(Stage.Web.Record.pets[0].id, Stage.Web.Record.mountPetId);
		Assert.Single(Stage.Web.Record.pets);
	}

	[Fact]
	public void BuyingWithTheServerStoppedShowsTheError()
	{
		pet_sceneMaker pet = Open<pet_sceneMaker>("Pet");
		Click(PetSlot(pet, 0));
		Stage.Web.Stop();
		try
		{
			// The purchase fails into the OK panel, and the waiting sprite goes away. The finally
			// block then starts the server again.
			pet.UpgradeBtnClick();
			Stage.Until(() => PetOkText(pet) != null);
			Assert.False(pet.settingSpr.activeSelf);
		}
		finally
		{
			Stage.Web.Start();
		}
	}

	[Fact]
	public void UpgradingAndSellingAPet()
	{
		Stage.Web.Record.pets.Add(new OwnedItem { id = "p1", csvId = 1 });
		Stage.Web.Record.mountPetId = "p1";
		pet_sceneMaker pet = Open<pet_sceneMaker>("Pet");

		// The mounted level-1 Chick's level-up takes 500 gold (3000 to 2500). At level 2, the next
		// price is 1,000.
		pet.UpgradeBtnClick();
		Stage.Until(() => PetOkText(pet) != null);
		Assert.Equal("Chick\n레벨 2 으로 레벨업!", PetOkText(pet));
		Assert.Equal(2500, Stage.Web.Record.gold);
		Assert.Equal(2, Stage.Web.Record.pets[0].level);
		Assert.Equal("2", Text(PetSlot(pet, 0).transform.FindChild("level")));
		Assert.Equal("1,000", pet.priceLabel.text);
		pet.OnOkPanelOkBtnClick();

		// The sale offers 1,500 gold, giving 2500 + 1500 = 4000 afterwards. The pet and its mount
		// go on both sides, and the Chick slot is locked again.
		pet.SellBtnClick();
		Assert.Equal("Chick 펫을\n1,500 골드에 판매합니다.", Text(pet.sellDialog.transform.GetChild(1).FindChild("noticeLabel")));
		pet.OnCloseSellDialog();
		Assert.False(pet.sellDialog.gameObject.activeSelf);
		pet.SellBtnClick();
		pet.OnSellPet();
		Stage.Until(() => !pet.settingSpr.activeSelf);

		Assert.False(pet.sellDialog.gameObject.activeSelf);
		Assert.Empty(Stage.Web.Record.pets);
		Assert.Equal(string.Empty, Stage.Web.Record.mountPetId);
		Assert.Equal(4000, PlayerManager.GetInst().GetGold());
		Assert.Null(PlayerManager.GetInst().GetCurPet());
		Assert.Equal("pet_buygold_btn", pet.upgradeButton.GetComponent<UIButton>().normalSprite);
		Assert.Equal("pet_status_locked_gold", PetSlot(pet, 0).transform.FindChild("price").GetComponent<UISprite>().spriteName);
	}
}
