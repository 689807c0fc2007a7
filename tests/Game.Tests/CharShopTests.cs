/*
 * Drives the character scene and the gold draw shop from the lobby, and checks the screens against
 * the client's PlayerManager and the web API's record. Each test sets Stage.Web.Record, calls
 * Stage.Lobby, opens a scene through the lobby maker and then waits with Stage.Scene or
 * Stage.Until, because the answers come frames later. Drags pick a character in the scroll, and
 * public handlers stand for button presses. Rolls makes the shop's draws predictable, and Dispose
 * puts a plain random back after each test.
 */
using System;
using System.Collections.Generic;
using Soomla.Store;
using UnityEngine;
using Xunit;

// The character scene and the gold draw shop, opened from the lobby as the player does.
public class CharShopTests : IDisposable
{
	/// <summary>
	/// xUnit makes a new instance for each test, so every test starts from Stage.Reset.
	/// </summary>
	public CharShopTests()
	{
		Stage.Reset();
	}

	public void Dispose()
	{
		Stage.Web.Random = new System.Random();
	}

	// The web API's draws: each Next gives the next roll (the character table's rates in order:
	// 0 rabbit, 40 lion, ...).
	class Rolls : System.Random
	{
		/// <summary>
		/// Next ignores maxValue and dequeues the next roll, so a test must give one roll per draw;
		/// Dequeue throws once the queue is empty.
		/// </summary>
		Queue<int> rolls;

		public Rolls(params int[] values)
		{
			rolls = new Queue<int>(values);
		}

		public override int Next(int maxValue)
		{
			return rolls.Dequeue();
		}
	}

	static char_sceneMaker OpenChar()
	{
		Stage.Maker<slobby_sceneMaker>().GoToCharScene();
		char_sceneMaker scene = Stage.Scene<char_sceneMaker>("Char");
		Stage.Until(() => scene.charName.text != null);
		return scene;
	}

	// Drags the scroll sideways and lets go, as the Player's drag does: it recentres.
	static void Drag(char_sceneMaker scene, float dx)
	{
		GameObject thumb = scene.scroll.GetChild(0).gameObject;
		thumb.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
		thumb.SendMessage("OnDrag", new Vector2(dx, 0f), SendMessageOptions.DontRequireReceiver);
		thumb.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
		// The drag ends only once the SpringPanel on the scroll's parent has turned itself off, so
		// the labels read afterwards belong to the settled character.
		SpringPanel spring = scene.scroll.transform.parent.GetComponent<SpringPanel>();
		Stage.Until(() => !spring.enabled);
	}

	static shop_sceneMaker OpenShop()
	{
		Stage.Maker<slobby_sceneMaker>().GoToShop();
		return Stage.Scene<shop_sceneMaker>("Shop");
	}

	static void Back(Action back)
	{
		back();
		Stage.Scene<slobby_sceneMaker>("SLobby");
	}

	// The character the lobby shows.
	static string Shown()
	{
		// Panel1 must hold exactly one model; its clone name, such as lion(Clone), tells which
		// character is current.
		Transform panel = GameObject.Find("/Panel1").transform;
		Assert.Equal(1, panel.childCount);
		return panel.GetChild(0).name;
	}

	static void Escape()
	{
		Input.PressKey(KeyCode.Escape);
		Engine.Frame();
	}

	/// <summary>
	/// Owning 101 besides the starting 100 gives 2/5, and mounting it opens the scene on Lion. Lion
	/// is child 1, and the panel's clipOffset must come within one unit of it.
	/// </summary>
	[Fact]
	public void CharScrollShowsEveryCharacterCentredOnTheCurrent()
	{
		Stage.Web.Record.characters[101] = 1;
		Stage.Web.Record.mountCharacterCsvId = 101;
		Stage.Lobby();
		char_sceneMaker scene = OpenChar();
		Assert.Equal("Lion", scene.charName.text);
		string[] sprites = { "char_rabbit_thumnail", "char_lion_thumnail", "char_man_thumnail", "char_monkey_thumnail", "char_ghost_thumnail" };
		Assert.Equal(sprites, scene.scroll.GetChildList().ConvertAll(t => t.GetComponent<UISprite>().spriteName).ToArray());
		// Owned ones plain, those for sale dimmed, the hidden one black.
		Assert.Equal(Color.white, scene.scroll.GetChild(1).GetComponent<UISprite>().color);
		Assert.Equal(new Color(0.2f, 0.2f, 0.2f), scene.scroll.GetChild(2).GetComponent<UISprite>().color);
		Assert.Equal(Color.black, scene.scroll.GetChild(4).GetComponent<UISprite>().color);
		Assert.Equal("2/5", GameObject.Find("UI Root/Panel1/CharCount").GetComponent<UILabel>().text);
		UIPanel panel = scene.scroll.transform.parent.GetComponent<UIPanel>();
		Stage.Until(() => Math.Abs(panel.clipOffset.x - scene.scroll.GetChild(1).localPosition.x) < 1f);

		// A leftward drag of 0.6 of a cell settles on index 2, Man, which is for sale and offers
		// Buy. Two cells further is index 4, the hidden one, which offers OK.
		Drag(scene, -scene.scroll.cellWidth * 0.6f);
		Assert.Equal("Man", scene.charName.text);
		Assert.Equal("\"...........\"", scene.voiceComment.text);
		Assert.Equal("Buy", scene.okBtn.transform.FindChild("Label").GetComponent<UILabel>().text);
		Drag(scene, -scene.scroll.cellWidth * 2);
		Assert.Equal("???", scene.charName.text);
		Assert.Equal("OK", scene.okBtn.transform.FindChild("Label").GetComponent<UILabel>().text);
	}

	[Fact]
	public void ChoosingAnOwnedCharacterMountsItAndTheCurrentOneGoesBack()
	{
		Stage.Web.Record.characters[101] = 1;
		Stage.Lobby();
		char_sceneMaker scene = OpenChar();
		Assert.Equal("Rabbit", scene.charName.text);
		Drag(scene, -scene.scroll.cellWidth);
		Assert.Equal("Lion", scene.charName.text);
		Back(scene.OnCharacterChoiceOk);
		Assert.Equal(101, Stage.Web.Record.mountCharacterCsvId);
		Assert.Equal(101, PlayerManager.GetInst().GetCurCharacter().GetChar().GetId());
		Assert.Equal("lion(Clone)", Shown());

		// The server's mount is reset behind the client. Choosing the still-current Lion leaves it
		// at 0, so an unchanged choice sends nothing.
		Stage.Web.Record.mountCharacterCsvId = 0;
		scene = OpenChar();
		Assert.Equal("Lion", scene.charName.text);
		Back(scene.OnCharacterChoiceOk);
		Assert.Equal(0, Stage.Web.Record.mountCharacterCsvId);
	}

	/// <summary>
	/// Man, two cells on, is for sale. The store answers without a payment, so the notice shows the
	/// failure and neither side gains 102.
	/// </summary>
	[Fact]
	public void StoreAnswersUnpaidAndOnlyAPaidPurchaseBuysTheCharacter()
	{
		Stage.Lobby();
		char_sceneMaker scene = OpenChar();
		Drag(scene, -scene.scroll.cellWidth * 2);
		scene.OnCharacterChoiceOk();
		Assert.False(scene.waitingObj.activeSelf);
		Assert.True(scene.noticeObj.activeSelf);
		Assert.Equal("캐릭터 구매에 실패했습니다.", scene.noticeObj.transform.GetChild(1).FindChild("noticeLabel").GetComponent<UILabel>().text);
		Assert.False(PlayerManager.GetInst().IsExistCharacter(102));
		Assert.False(Stage.Web.Record.characters.ContainsKey(102));
		scene.OnOkBoxOkBtnClick();
		Assert.False(scene.noticeObj.activeSelf);

		// A market purchase with an order id stands for the payment. Afterwards both sides own
		// 102, the count is 2/5 (100 and 102) and Man's thumbnail turns white.
		StoreEvents.OnMarketPurchase(CashShopAssets.CHARACTER_MAN_ITEM, string.Empty, new Dictionary<string, string> { { "orderId", "o1" } });
		Stage.Until(() => PlayerManager.GetInst().IsExistCharacter(102));
		Assert.Equal(1, Stage.Web.Record.characters[102]);
		Assert.Equal("2/5", GameObject.Find("UI Root/Panel1/CharCount").GetComponent<UILabel>().text);
		Assert.Equal(Color.white, scene.scroll.GetChild(2).GetComponent<UISprite>().color);
		Assert.Equal("OK", scene.okBtn.transform.FindChild("Label").GetComponent<UILabel>().text);
	}

	// A button's target is a public method: the Player does not reach the private after-purchase step.
	[Fact]
	public void ThePlayerRefusesAMethodNoButtonTargets()
	{
		Stage.Lobby();
		char_sceneMaker scene = OpenChar();
		Drag(scene, -scene.scroll.cellWidth * 2);
		// Stage.Say takes a typed command and returns its reply. The refused click leaves the
		// server without 102, even after half a second of frames.
		Assert.Contains("no public method RequestWebCharBuy", Stage.Say("click RequestWebCharBuy"));
		Engine.Run(0.5f);
		Assert.False(Stage.Web.Record.characters.ContainsKey(102));
	}

	[Fact]
	public void TheHiddenCharacterIsNotChosen()
	{
		Stage.Lobby();
		char_sceneMaker scene = OpenChar();
		Drag(scene, -scene.scroll.cellWidth * 4);
		Assert.Equal("???", scene.charName.text);
		// Choosing the hidden index 4 keeps the mount at 100 and adds nothing to the owned
		// characters.
		Back(scene.OnCharacterChoiceOk);
		Assert.Equal(100, Stage.Web.Record.mountCharacterCsvId);
		Assert.Equal(new[] { 100 }, Stage.Web.Record.characters.Keys);
	}

	[Fact]
	public void DrawTakesTheGoldRevealsTheCharacterAndMountsIt()
	{
		// Rolls 0 and 40 give Rabbit, then Lion. Rabbit is already owned, so it gets no new badge,
		// and the gold falls from 2000 to 1000. So a draw costs 1000, and the second draw leaves 0
		// on both sides.
		Stage.Web.Record.gold = 2000;
		Stage.Web.Random = new Rolls(0, 40);
		Stage.Lobby();
		shop_sceneMaker shop = OpenShop();
		shop.OnPickBtnClick();
		Stage.Until(() => shop.nogo_btn.activeSelf);
		Assert.Equal("Rabbit", shop.effbg2.transform.FindChild("title").GetComponent<UILabel>().text);
		Assert.False(shop.effbg2.transform.FindChild("newBadge").gameObject.activeSelf);
		Assert.Equal("1000", shop.mGold.text);
		Assert.True(shop.yesgo_btn.activeSelf);

		shop.OnPickBtnClick();
		Stage.Until(() => shop.nogo_btn.activeSelf);
		Assert.Equal("Lion", shop.effbg2.transform.FindChild("title").GetComponent<UILabel>().text);
		Assert.True(shop.effbg2.transform.FindChild("newBadge").gameObject.activeSelf);
		Assert.Equal(4, shop.effbg2.transform.childCount);
		Assert.Equal(0, PlayerManager.GetInst().GetGold());
		Assert.Equal(0, Stage.Web.Record.gold);
		// No gold for a third draw.
		Assert.False(shop.yesgo_btn.activeSelf);

		Back(shop.OnPickedOkClick);
		Assert.Equal(101, Stage.Web.Record.mountCharacterCsvId);
		Assert.Equal("lion(Clone)", Shown());
	}

	[Fact]
	public void DrawWithoutTheGoldIsRefused()
	{
		Stage.Lobby();
		shop_sceneMaker shop = OpenShop();
		// Spent meanwhile elsewhere: the server's record has less than the client believes.
		Stage.Web.Record.gold = 500;
		shop.OnPickBtnClick();
		Stage.Until(() => shop.ok_window.activeSelf);
		// The server refuses the draw. The failure text appears, the shown gold stays at the
		// client's 3000 and nothing new is owned.
		Assert.Equal("상점 - 구매에 실패했습니다.", shop.ok_window.transform.FindChild("Dialog").FindChild("body").GetComponent<UILabel>().text);
		Assert.False(shop.shut_window.activeSelf);
		Assert.Equal("3000", shop.mGold.text);
		Assert.Equal(new[] { 100 }, Stage.Web.Record.characters.Keys);
		Back(Escape);
	}

	[Fact]
	public void ShopEscapeWaitsForTheDrawToEnd()
	{
		Stage.Lobby();
		shop_sceneMaker shop = OpenShop();
		shop.OnPickBtnClick();
		// Escape during a draw is not obeyed: half a second later the Shop is still loaded. Only
		// after the draw has ended does Escape lead back.
		Escape();
		Engine.Run(0.5f);
		Assert.Equal("Shop", Application.loadedLevelName);
		Stage.Until(() => shop.nogo_btn.activeSelf);
		Back(Escape);
	}
}
