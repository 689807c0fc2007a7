/*
 * Draws one pet slot for the pet scene and passes clicks to the scene maker found under
 * /SceneMaker. The scene maker calls RefreshScene with a pet, a State and a selected flag.
 * RefreshScene toggles the slot's pet, level, equip, price and select children, and takes the
 * level from the player's owned-pet map. OnClick uses the reference that Init looks up, so Start
 * must run before any click.
 */
using UnityEngine;

public class pet_petSlot : MonoBehaviour
{
    private pet_sceneMaker sceneMaker;
	/// <summary>
	/// Last non-null pet given to RefreshScene; a call with null leaves it unchanged, so a click
	/// still reports the earlier pet.
	/// </summary>
	private Pet m_csvPet;


	/// <summary>
	/// Equiped and Having light the equip sprite; GoldBuy and GemBuy light the price sprite and
	/// hide the level; None changes neither.
	/// </summary>
	public enum State{
		None,
		Equiped,
		Having,
		GoldBuy,
		GemBuy
	}

    // Use this for initialization
    void Start()
    {
        Init();
    }

    private void Init()
    {
        // The leading slash limits Find to a root-level object named SceneMaker.
        sceneMaker = GameObject.Find("/SceneMaker").GetComponent<pet_sceneMaker>();
    }

    // Update is called once per frame
    void Update()
    {

    }

    void OnClick()
    {
		SoundManager.GetSingleton().PlayShot("snd_button_beep");
		sceneMaker.SelectPetSlot(m_csvPet);
	}

	//강화된 레벨을 표시해준다.
	public void RefreshScene(Pet csvPet,State state,bool isSelected){
		//널체크
		if(csvPet != null){
			m_csvPet = csvPet;
		}

		Transform levelTransform = this.transform.FindChild("level");
		UISprite petSprite = transform.FindChild("pet").GetComponent<UISprite>();
		if(csvPet == null){
			petSprite.gameObject.SetActive(false);
			levelTransform.gameObject.SetActive(false);
		}else{
			petSprite.gameObject.SetActive(true);
			levelTransform.gameObject.SetActive(true);
			petSprite.spriteName = "pet_" + csvPet.GetResName() + "_thumbnail";
		}

		if(state == State.Equiped){
			Transform equipTransform = this.transform.FindChild("equip");
			if(equipTransform != null){
				UISprite equipStateSprite = equipTransform.GetComponent<UISprite>();
				equipStateSprite.gameObject.SetActive(true);
				equipStateSprite.spriteName = "pet_status_equiped";
			}
		}else if(state == State.Having){
			Transform possessionTransform = this.transform.FindChild("equip");
			if(possessionTransform != null){
				UISprite possessionStateSprite = possessionTransform.GetComponent<UISprite>();
				possessionStateSprite.gameObject.SetActive(true);
				possessionStateSprite.spriteName = "pet_status_possession";
			}
		}else if(state == State.GoldBuy){
			Transform priceTransform = this.transform.FindChild("price");
			if(priceTransform != null){
				UISprite priceStateSprite = priceTransform.GetComponent<UISprite>();
				priceStateSprite.gameObject.SetActive(true);
				priceStateSprite.spriteName = "pet_status_locked_gold";
				levelTransform.gameObject.SetActive(false);
				// The price label is the first child of the price object, and the price is read
				// from csvPet, so the buy states expect a non-null pet.
				priceTransform.GetChild(0).GetComponent<UILabel>().text = csvPet.GetGoldPrice().ToString();
			}
		}else if(state == State.GemBuy){
			Transform priceTransform = this.transform.FindChild("price");
			if(priceTransform != null){
				UISprite priceStateSprite = priceTransform.GetComponent<UISprite>();
				priceStateSprite.gameObject.SetActive(true);
				priceStateSprite.spriteName = "pet_status_locked_gem";
				levelTransform.gameObject.SetActive(false);
				priceTransform.GetChild(0).GetComponent<UILabel>().text = csvPet.GetGemPrice().ToString();
			}
		}

		if(levelTransform != null && csvPet != null){
			UILabel levelLabel = levelTransform.GetComponent<UILabel>();
		
			// An owned pet shows its stored level and any other pet shows 1; the text is set even
			// when a buy state has hidden the level object.
			if(PlayerManager.GetInst().GetPetMap().ContainsKey(csvPet.GetId())){
				PetOwn petOwn = PlayerManager.GetInst().GetPetMap()[csvPet.GetId()];
				levelLabel.text = petOwn.GetLevel().ToString();
			}else{
				levelLabel.text = "1";
			}
			
		}
		
		// Markers are only switched on here, never off.
		if(isSelected == true){
			var selectTransform = this.transform.FindChild("select");
			if(selectTransform != null){
				selectTransform.gameObject.SetActive(true);
			}
		}
	}
}
