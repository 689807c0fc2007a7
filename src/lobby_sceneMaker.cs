/*
 * Sets up the lobby. It resets the gold reducer, switches from in-game to out-game music and
 * writes the player's total score and name into their own friend entry. It then fills in the class
 * icon, the name, the current pet and the ranked friend grid, and pushes "Lobby" as a scene step.
 * Buttons load the character, equip, pet and shop scenes, and Escape opens an exit panel whose OK
 * quits the application.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class lobby_sceneMaker : MonoBehaviour {

	public UISprite userClass;
	public UILabel userName;
	public UIReuseGrid friendListGrid;

	public GameObject petSlotObj;
	public UILabel petName;

	public GameObject petSlotPrefab;
	public GameObject exitPanel;
	

	void Start ()
	{
		// Init Info
		PlayerManager.GetInst().SetGoldReducer(0);
		
		// SetupSound
		SoundManager.GetSingleton().Stop("bgm_ingame");
		SoundManager.GetSingleton().Play("bgm_outgame", true);
		
		// set my rank score and name
		FriendManager.GetInst().GetMe().SetRankPoint(PlayerManager.GetInst().GetTotalScore());
		FriendManager.GetInst().GetMe().SetShowName(PlayerManager.GetInst().GetShowName());

		// set Data
		RefreshScene();
		
		// Show status bar
        PlayerManager.GetInst().RefreshStatusBar();
        PlayerManager.GetInst().PushSceneStep("Lobby");
	}
	
	void Update () {
		
		if( Input.GetKeyDown (KeyCode.Escape))
			OpenExitPanel ();
	}

	public void GoTutorial()
	{
		Tutorial.GetInst().StartTutorial();
	}
	
	private void RefreshScene()
	{
		// Player Icon
		CharacterOwn charac = PlayerManager.GetInst().GetCurCharacter();
		Character character = charac.GetChar();
		int curClass = character.GetClass();
		// For example, class 3 selects sprite "ui_ch_package_3".
		userClass.spriteName = "ui_ch_package_" + curClass;
		
		//User Name
		userName.text = PlayerManager.GetInst().GetShowName();

		// Pet
		PetOwn pet = PlayerManager.GetInst().GetCurPet();
		// With no current pet, the name is blanked and the slot is refreshed with null.
		if (pet != null) {
			petName.text = pet.GetPet().GetName();
			petSlotPrefab.GetComponent<pet_petSlot>().RefreshScene(pet.GetPet(), pet_petSlot.State.None, false);
		} else {
			petName.text = string.Empty;
			petSlotPrefab.GetComponent<pet_petSlot>().RefreshScene(null, pet_petSlot.State.None, false);
		}
		
		// Friend List
		RefreshFriendList();
	}

	public void RefreshFriendList()
	{
		
		List<Friend> FriendList = FriendManager.GetInst().GetFriendList();
		
		// Sorts by score, highest first: scores 500, 900, 700 become 900, 700, 500 and get ranks
		// 1, 2, 3 below. Tied scores still get distinct consecutive ranks, in an order that
		// List.Sort leaves unspecified.
		FriendList.Sort(new Comparison<Friend>( 
			(x, y) => { 
			if(x.GetScore() > y.GetScore()) return -1; 
			if(x.GetScore() < y.GetScore()) return 1; 
			return 0; } ));
		
		int rank = 1;
		foreach(Friend friend in FriendManager.GetInst().GetFriendList())
		{
			friend.SetRank(rank);
			rank++;
		}		
		
		// This sort uses Friend's default ordering rather than the score comparison above, and the
		// grid shows entries in this order.
		FriendManager.GetInst().GetFriendList().Sort();	
		
		foreach(Friend friend in FriendManager.GetInst().GetFriendList())
		{
			FriendSlotData myData = new FriendSlotData();
			myData.data = friend;
			// Items are all added first, and the cells are refreshed once afterwards.
			friendListGrid.AddItem(myData, false);
		}
		
		friendListGrid.UpdateAllCellData();
	}

	
	// Event Handler
	public void OnCharacterBtnClick ()
	{
		AutoFade.LoadLevel("Char", 0.3f, 0.3f, Color.black);
	}

	public void OnEquipBtnClick ()
	{
		AutoFade.LoadLevel("Equip", 0.3f, 0.3f, Color.black);
	}

	public void OnPetBtnClick ()
	{
		AutoFade.LoadLevel("Pet", 0.3f, 0.3f, Color.black);
	}
	
	public void OnStoreBtnClick ()
	{
		AutoFade.LoadLevel("Shop", 0.3f, 0.3f, Color.black);
	}
	
	void OpenExitPanel() {
		exitPanel.SetActive(true);
	}
	
	public void OnExitOk() {
		Application.Quit();
	}
	
	public void OnExitCancel() {
		exitPanel.SetActive(false);
	}
}
