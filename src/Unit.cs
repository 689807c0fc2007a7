/*
 * Drives one player character in a tag game: its movement, HP and SP, buffs, effects, animation
 * and the tagger role. For the local user, FixedUpdate runs RecvSingleData each fixed step to
 * predict a position from joystick input. RecvNetPos runs once per network tick for every unit: it
 * applies item use, dash and special skill, advances timers through TimeStamp, resolves wall and
 * object collisions, and for the local user sends a sync message through SendMovingData. Both
 * paths set startPos, viewPos, moveTime and lerpRate, which FixedUpdate then uses to move the
 * transform smoothly toward viewPos. Start must run first, because it caches the child objects, UI
 * bars and clip names that the other methods use, and user, sceneMaker and listHpBar must be
 * assigned before it runs.
 */
using System.Net.Json;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class Unit : MonoBehaviour {
	public User user;
	public CNJoystick joystick;
	/// <summary>
	/// Raw input direction from the joystick, already negated while controls are reversed;
	/// FixedUpdate feeds it to RecvSingleData for the local user.
	/// </summary>
	private Vector3 inputDir;
	/// <summary>
	/// Normalized direction from the last RecvSingleData; SendMovingData sends it as "dir".
	/// </summary>
	protected Vector3 moveDir = Vector3.zero;
	/// <summary>
	/// Last nonzero move direction, pointing down at first; UpdateNetDirObj aims the net arrow with
	/// it.
	/// </summary>
	protected Vector3 lookDir = new Vector3(0,-1,0);
	/// <summary>
	/// Target position that FixedUpdate interpolates the transform toward; it stays unchanged while
	/// the unit is stunned.
	/// </summary>
	public Vector3 viewPos;
	/// <summary>
	/// Last position received in RecvNetPos; tag distance and object collisions are measured from
	/// it.
	/// </summary>
	public Vector3 netPos;
	public Vector3 lastNetDir = new Vector3(0,-1,0);
	/// <summary>
	/// Origin of the interpolation; both receive methods reset it to the current transform position
	/// so motion continues from where the unit is drawn.
	/// </summary>
	public Vector3 startPos;
	/// <summary>
	/// Position written into the sync message; set by RecvSingleData and SetPosition.
	/// </summary>
	protected Vector3 sendPos;
	/// <summary>
	/// Interpolation factor between startPos and viewPos; reset to 0 on each receive and raised in
	/// FixedUpdate, capped at 4, so it can run past 1.
	/// </summary>
	private float lerpRate;
	protected float moveTime = 0.2f;
	/// <summary>
	/// Accumulates TimeStamp deltas; each time it passes 1 it triggers SecondUpdate and drops by 1.
	/// </summary>
	private float secondTimer = 0;
	protected float stunDuration = 1.0f;
	private float stunTimer = 0;
	private float startTime = 0;
	/// <summary>
	/// Accumulates dash time so that NormalSkill drains SP in 0.1 s steps.
	/// </summary>
	private float spDrainTimer = 0;
	public string charName;
	/// <summary>
	/// Clip names built in Start by appending a suffix to charName; AnimationUpdate plays the _m
	/// idle, walk and stun clips while IsTagger is true.
	/// </summary>
	private string aniIdle;
	private string aniIdleTagger;
	private string aniWalk;
	private string aniWin;
	private string aniLose;
	private string aniLoseTagger;
	private string aniWalkTagger;
	private string aniStun;
	private string aniStunTagger;
	private string aniChange;
	private string aniChangeTagger;
	public tk2dTileMap tileMap;
	protected MapManager mapManager;
	protected Transform myTransform;
	protected Transform nameLabelTransform;
	protected Transform iconTransform;
	protected Transform hpBarTransform;
	protected tk2dSprite hpBarSprite;
	public tk2dSprite flagIcon;
	public tk2dSprite subIcon;
	public UIProgressBar statusHpBar;
	public UIProgressBar statusSpBar;
	public tk2dUIProgressBar miniHpBar;
	/// <summary>
	/// hpMax and spMax are raised in Start by the user's HpUp and SpUp skill values; sp starts at 0
	/// and is kept in [0, spMax] by OffsetSp.
	/// </summary>
	protected float hpMax = 50;
	protected float hp = 50;
	protected float spMax = 60;
	protected float sp;
	protected float baseSpeed = 2f;
	/// <summary>
	/// Added to the speed multiplier while dashing, so a dash turns 1.0 into 1.4 before other
	/// buffs.
	/// </summary>
	protected float dashSpeedBonus = 0.4f;
	/// <summary>
	/// Active buffs; UpdateBuffs drops each one as soon as its m_enable is false.
	/// </summary>
	private List<Buff> buffs = new List<Buff>();
	/// <summary>
	/// Buffs queued by ReserveBuff; UpdateAllBuffEvent adds them only after it has finished looping
	/// over buffs, so code running inside UpdateEvent can queue a buff without changing the list
	/// that loop enumerates.
	/// </summary>
	private List<Buff> reservedBuffs = new List<Buff>();
	public tk2dTextMesh nameLabel;
	Transform taggerIcon;
	Transform equipEffectTransform;
	Transform petTransform;
	/// <summary>
	/// One entry per effect name, so AddEffect with a name that is already shown only changes its
	/// remaining time.
	/// </summary>
	private Dictionary<string, EffectManager.EffectProp> effects = new Dictionary<string, EffectManager.EffectProp>();
	public SmoothMoves.BoneAnimation boneAnimation;
	private float netDeltaTime;
	/// <summary>
	/// RGB that OnAlphaUpdate applies to every part of the unit together with the current alpha;
	/// SetColor changes it.
	/// </summary>
	private Color baseColor = Color.white;
	private bool isDashing = false;
	protected float lastMoveTime;
	/// <summary>
	/// Last walking direction; AnimationUpdate flips facing only when the x sign of the new
	/// direction differs from it.
	/// </summary>
	protected Vector3 lastAnimDir = new Vector3(0,0,0);
	public Vector3 netDir;
	/// <summary>
	/// Current transparency, used as the start value of the fade in RemoveTransparent and reset to
	/// 1 there.
	/// </summary>
	public float alpha = 1f;
	/// <summary>
	/// Counts positive OffsetSp calls, not the amount gained.
	/// </summary>
	private int acquireSpCount = 0;
	/// <summary>
	/// True for 0.4 s after ChangeAniEnd starts; while set, AnimationUpdate plays a change clip
	/// instead of walking.
	/// </summary>
	private bool isChanging = false;
	public bool isStunned = false;
	public bool isDead = false;
	public bool isWin = false;
	public GameObject characterObj;
	public int slotIndex = 0;
	public bool skill2Pressed;
	public bool itemUsePressed;
	public Bush_obj bush = null;
	public bool isHidden = false;
	public int bushId;
	public game_sceneMaker sceneMaker;

	private UILabel hpLabel;
	private UILabel spLabel;
	
	/// <summary>
	/// Single item slot: EatItem overwrites it and ItemUse applies it to this unit as a buff.
	/// </summary>
	protected Buff heldItem = null;
	/// <summary>
	/// Set by CollisionCheck on wall contact and cleared at the start of each RecvNetPos; while
	/// set, FixedUpdate uses the clamped Vector3.Lerp for remote units as well.
	/// </summary>
	protected bool isTouchingWall = false;
	/// <summary>
	/// While set, CollisionCheck zeroes the move direction; Die sets it for 3 s, and Win and
	/// SetMovingLock set it too.
	/// </summary>
	private bool isMovingLocked;
	private bool isItemUseLocked;
	public ItemBox_obj itemBox;
	public UIProgressBar listHpBar;
	public UILabel listNameLabel;
	public bool isExited = false;
	/// <summary>
	/// Aiming arrow shown to the local user while the held item is a NetAttack; it is destroyed on
	/// item use or when a new item is eaten.
	/// </summary>
	private GameObject netDirObj;
	/// <summary>
	/// Dash particle object, created on the first dash and then reused.
	/// </summary>
	private GameObject dustEffect;
	private game_equipEffect equipEffect;
	public bool isLoaded;
	public int tagReason = 0;
	// Kills credited by this unit's HP curses; counted into the result score.
	public int killCount = 0;
	// The tagger role must pass on (a Change curse, or the tagger going out); game_sceneMaker
	// picks the new tagger on its next tick and clears it.
	public bool scoreUp = false;
	public bool isFirstCurseEat = false;
	// The tutorial is reviving this unit.
	public bool bDying = false;
	

	protected bool isControlReversed = false;
	protected bool isViewReversed = false;
	protected bool isSightReduced = false;
	/// <summary>
	/// Queue of equipment to show; UpdateEquipEffect shows its head once the previous one has
	/// finished.
	/// </summary>
	private List<Equipment> equipShowList = new List<Equipment>();
	private PetOwn ownedPet = null;
	private GameObject petGameObject;
	protected bool isSpeedReduced = false;
	private SmoothMoves.BoneAnimation petAnimation;
	public bool isFinished = false;

	/// <summary>
	/// Caches the transform before Start, because FixedUpdate, the collision code and
	/// AnimationUpdate read myTransform every frame.
	/// </summary>
	protected virtual void Awake()
	{
		myTransform = transform;
	}

	// Use this for initialization
	protected virtual void Start () {
		// Instantiated objects get a "(Clone)" suffix; removing it lets charName match the child
		// that holds the BoneAnimation and the clip name prefixes.
		charName = gameObject.name;
		charName = charName.Replace("(Clone)", string.Empty);
		// These lookups expect children named icon, hpBar, nameLabel, equipEffect and one named
		// after charName; a missing one makes GetComponent run on null.
		flagIcon = transform.FindChild ("icon").GetComponent<tk2dSprite> ();

		miniHpBar = transform.FindChild ("hpBar").GetComponent<tk2dUIProgressBar> ();
		nameLabel = transform.FindChild("nameLabel").GetComponent<tk2dTextMesh>();
		boneAnimation = transform.FindChild (charName).GetComponent<SmoothMoves.BoneAnimation> ();
		characterObj = boneAnimation.gameObject;
		startTime = Time.time;

		if(joystick != null)
		{
			joystick.JoystickMovedEvent += MovedJoystick;
			joystick.FingerLiftedEvent += StopJoystick;
		}
		
		// For example a HpUp value of 10 makes hpMax 60, and the unit starts at full HP.
		float hpUp = user.GetSkillValue(Skill.SkillType.HpUp,0,null);
		hpMax += hpUp;
		hp = hpMax;

		float spUp = user.GetSkillValue(Skill.SkillType.SpUp,0,null);
		spMax += spUp;
		
		aniIdle = charName + "_idle";
		aniIdleTagger = charName + "_idle_m";
		aniWalk = charName + "_walk";
		aniWalkTagger = charName + "_walk_m";
		aniLose = charName + "_lose";
		aniLoseTagger = charName + "_lose_m";
		aniStun = charName + "_stun";
		aniStunTagger = charName + "_stun_m";
		aniChange = charName + "_change";
		aniChangeTagger = charName + "_change_m";
		aniWin = charName + "_win";

		nameLabel.text = user.id;
		nameLabel.font = LanguageManager.GetInst().GetTk2dFontDataByUser(user);

		// Every child text mesh of the name label gets the same text and font as the label.
		for (int n = 0; n < nameLabel.transform.childCount; n++) {
			tk2dTextMesh t=nameLabel.transform.GetChild(n).GetComponent<tk2dTextMesh>();
			t.text=nameLabel.text;
			t.font=LanguageManager.GetInst().GetTk2dFontDataByUser(user);
		}

		nameLabelTransform = nameLabel.transform;
		hpBarTransform = miniHpBar.transform;
		hpBarSprite = miniHpBar.GetComponent<tk2dSprite> ();
		iconTransform = flagIcon.transform;
		equipEffectTransform = transform.FindChild ("equipEffect");
		equipEffect = equipEffectTransform.GetComponent<game_equipEffect> ();

		mapManager = MapManager.GetInst();
		// The status bars are found by absolute path in the UI hierarchy; every unit holds them,
		// but only the local user's unit writes to them.
		statusHpBar = GameObject.Find ("/UI Root/Panel1/Status/hpBar").GetComponent<UIProgressBar> ();
		statusSpBar = GameObject.Find ("/UI Root/Panel1/Status/spBar").GetComponent<UIProgressBar> ();
		if( SubUtil.IsExistFlag(user.country) )
		{
			flagIcon.SetSprite("game_flag_" + user.country);
		}
		else
		{
			flagIcon.SetSprite("game_flag_none");
		}

		// UpdateIconState reads listHpBar and hpBarSprite, so listHpBar must already be assigned
		// and hpBarSprite must be cached above this call.
		UpdateIconState ();
		// Only the local user's unit fills the status panel; hpLabel and spLabel are set only
		// here, which is why UpdateHpBar and UpdateSpBar check for the local user.
		if (user==UserManager.GetInst().myUser) {
			int cls = user.charOwn.GetChar ().GetClass ();
			UISprite sprite = GameObject.Find ("/UI Root/Panel1/Status").GetComponent<UISprite> ();
			sprite.spriteName = "game_ui_status"+cls;
			string charTitle = user.charOwn.GetChar ().GetName ();
			UISprite icon = GameObject.Find ("/UI Root/Panel1/Status/CharPanel/char_thum").GetComponent<UISprite> ();
			icon.spriteName = "char_" + charTitle + "_thumnail";
			icon.MakePixelPerfect ();
			icon.transform.localScale = Vector3.one * 0.8f;

			hpLabel = statusHpBar.transform.FindChild ("Label").GetComponent<UILabel> ();
			spLabel = statusSpBar.transform.FindChild ("Label").GetComponent<UILabel> ();
		}
		user.ReadyItemActive (ReadyItem.ItemType.RandomItemGet);
		user.ReadyItemActive (ReadyItem.ItemType.HPMaxPlus10);
		user.ReadyItemActive (ReadyItem.ItemType.HPMaxPlus5Spec);
		user.ReadyItemActive (ReadyItem.ItemType.HPMaxPlus10Spec);
		user.ReadyItemActive (ReadyItem.ItemType.FullSP);
		user.ReadyItemActive (ReadyItem.ItemType.SpeedUp7Sec);
		user.ReadyItemActive (ReadyItem.ItemType.NetAttackItemGet);
		user.ReadyItemActive (ReadyItem.ItemType.TrapItemGet);
		user.ReadyItemActive (ReadyItem.ItemType.TransparentItemGet);
		user.ReadyItemActive (ReadyItem.ItemType.SpeedItemGet);

		PetOwn petOwn=user.petOwn;
		// The pet is created as a child placed 0.3 to the side of the unit, and its animation is
		// kept so OnAlphaUpdate can tint it.
		if (petOwn!=null) {
			UnityEngine.Object obj=PetManager.GetInst().GetPetObj(petOwn.GetPet().GetResName());
			GameObject petObj=(GameObject)UnityEngine.Object.Instantiate(obj);
			petObj.transform.parent=transform;
			petObj.transform.localPosition=new Vector3(0.3f,0.04f,-0.001f);
			petObj.transform.localScale=Vector3.one;
			ownedPet=petOwn;
			petTransform=petObj.transform;
			petGameObject=petObj;
			petAnimation=petObj.GetComponent<SmoothMoves.BoneAnimation>();
		}
		// The bars are refreshed and the scene is told the unit is ready only after every cached
		// reference above exists.
		UpdateSpBar ();

		UpdateHpBar ();
		sceneMaker.UnitReadyed (this);
	}

	public virtual void StopJoystick()
	{
		inputDir = Vector3.zero;
	}

	/// <summary>
	/// Shows one queued equipment effect at a time: 0.1 s fade-in, 0.7 s hold, 0.1 s fade-out.
	/// m_bComplete blocks the next one until the fade-out ends; a remote unit that is transparent
	/// fades to 0 instead.
	/// </summary>
	private void UpdateEquipEffect()
	{
		// The queue head is removed at once, and m_bComplete stays true until the fade-out
		// finishes, so later entries wait.
		if (!equipEffect.m_bComplete && equipShowList.Count > 0) {
			Equipment equip=equipShowList[0];
			equipEffect.RefreshEffect(equip);
			equipEffect.m_bComplete=true;
			equipEffect.SetAlpha(0);
			equipEffectTransform.gameObject.SetActive(true);
			float a = 1.0f;
			if(user != UserManager.GetInst().myUser && IsOnTransparent())
			{
				a = 0;
			}
			iTween.ValueTo(equipEffect.gameObject, iTween.Hash("from", 0
			                                           ,"to", a
			                                           ,"time", 0.1f
			                                           ,"onupdate", (Action<float>)((value) =>
			                                                                        {
				equipEffect.SetAlpha(value);
			}), "oncomplete", (Action<object>)((obj) => {
				float alphaFrom = 1.0f;
				if(user != UserManager.GetInst().myUser && IsOnTransparent())
				{
					alphaFrom = 0;
				}
				iTween.ValueTo(equipEffect.gameObject, iTween.Hash("from", alphaFrom
				                                           ,"to", 0
				                                           ,"delay", 0.7f
				                                           ,"time", 0.1f
				                                           ,"onupdate", (Action<float>)((value) =>
				                                                                        {
					equipEffect.SetAlpha(value);
				}), "oncomplete", (Action<object>)((obj2) => {
					equipEffectTransform.gameObject.SetActive(false);
					equipEffect.m_bComplete = false;
				})
				                                           ));
			})
			                                           ));
			equipShowList.RemoveAt(0);
		}
	}

	public virtual void MovedJoystick(Vector3 heading)
	{
		// With controls reversed the heading is negated, so (1,0) becomes (-1,0).
		float a = 1.0f;
		if(isControlReversed)
		{
			a = -1.0f;
		}
		inputDir = heading * a;
		if(netDirObj)
		{
			UpdateNetDirObj();
		}
	}
	
	public void RemoveBuff(Buff buff)
	{
		buffs.Remove (buff);
	}

	public void AddEquipShow(Equipment equip)
	{
		equipShowList.Add(equip);
	}

	/// <summary>
	/// A dead unit ignores every buff, including heals.
	/// </summary>
	public void AddBuff(Buff buff)
	{
		if (isDead) {
			return;
		}

		// For removable buffs that are already used, the owner's DebuffPowerIncrease scales
		// duration and strength up first, then this unit's DebuffMyPowerReduce scales them down:
		// duration 4 with powerUp 0.25 becomes 5, and powerDown 0.2 then brings it to 4.
		if (buff.m_enableRemove && buff.IsUsed ()) {
			float powerUp = buff.m_owner.user.GetSkillValue(Skill.SkillType.DebuffPowerIncrease,0,this);
			buff.m_duringTime += buff.m_duringTime * powerUp;
			buff.m_param += buff.m_param * powerUp;

			float powerDown = user.GetSkillValue(Skill.SkillType.DebuffMyPowerReduce,0,null);
			buff.m_duringTime -= buff.m_duringTime * powerDown;
			buff.m_param -= buff.m_param * powerDown;
			// Some curse types also give this unit SP through a skill when they hit it.
			if (buff.GetType () == Buff.BuffType.SpeedMinusAll_S) {
				float spGain = user.GetSkillValuePer(Skill.SkillType.SlowCurseSpUp, 1, this);
				if (spGain>0) {
					OffsetSp(spGain);
				}
			} else if (buff.GetType () == Buff.BuffType.ViewReverseAll_S) {
				float spGain = user.GetSkillValuePer(Skill.SkillType.ViewInverseSpUp, 1, this);
				if (spGain>0) {
					OffsetSp(spGain);
				}
			} else if (buff.GetType () == Buff.BuffType.SightDecreaseAll_S) {
				float spGain = user.GetSkillValuePer(Skill.SkillType.SightReducerSpUp, 1, this);
				if (spGain>0) {
					OffsetSp(spGain);
				}
			} else if (buff.GetType () == Buff.BuffType.CtrlReverseAll_S) {
				float spGain = user.GetSkillValuePer(Skill.SkillType.ControlInverseSpUp, 1, this);
				if (spGain>0) {
					OffsetSp(spGain);
				}
			}
		}

		if (buff.GetType () == Buff.BuffType.HPPlus_S) {
			UnityEngine.Object heal = EffectManager.GetInst().GetParticleObj("eft_Heal");
			GameObject healObj = (GameObject)UnityEngine.Object.Instantiate(heal);
			healObj.transform.parent = myTransform;
			healObj.transform.localPosition = new Vector3 (0,0,-1.0f);
			healObj.transform.localScale = Vector3.one;
			SoundManager.GetSingleton ().PlayShot ("snd_potion");
		} else if (buff.GetType () == Buff.BuffType.SPPlus_S) {
			UnityEngine.Object obj = EffectManager.GetInst().GetParticleObj("eft_sp_get");
			GameObject spObj = (GameObject)UnityEngine.Object.Instantiate(obj);
			spObj.transform.parent = myTransform;
			spObj.transform.localPosition = new Vector3 (0,0,-1.0f);
			spObj.transform.localScale = Vector3.one;
			SoundManager.GetSingleton ().PlayShot ("snd_potion");
		}

		// For accumulated types, the first buff of the same type already in the list is
		// re-initialized from the new one; the new buff is neither begun nor added.
		if (buff.m_accumulated) {
			foreach(Buff b1 in buffs)
			{
				if(b1.GetType() == buff.GetType())
				{
					b1.Initialize(this, buff);
					return;
				}
			}
		}

		// Begin runs before the buff enters the list, so it is not yet visible to IsOnBuff or
		// GetSpeed.
		buff.Begin (this);
		buffs.Add (buff);
	}
	
	public void ReserveBuff(Buff buff)
	{
		reservedBuffs.Add(buff);
	}

	/// <summary>
	/// Every active buff gets its event first, and only then are reserved buffs added, after which
	/// the queue is emptied.
	/// </summary>
	public void UpdateAllBuffEvent(float a)
	{
		foreach (Buff b in buffs) {
			b.UpdateEvent(this,a);
		}
		foreach (Buff b in reservedBuffs) {
			AddBuff (b);
		}
		reservedBuffs.Clear ();
	}

	/// <summary>
	/// Calls Destroy on the first Key or HalfKey buff found and returns whether one was found.
	/// </summary>
	public bool RemoveKey()
	{
		for(int i = 0; i < buffs.Count; i++)
		{
			Buff buff = buffs[i];
			if(buff.GetType() == Buff.BuffType.Key || buff.GetType() == Buff.BuffType.HalfKey)
			{
				buff.Destroy();
				return true;
			}
		}
		return false;
	}
	public bool IsOnTransparent()
	{
		return IsOnBuff(Buff.BuffType.Transparent);
	}

	/// <summary>
	/// A buff of the type counts only while m_enable is true, so buffs that are switched off but
	/// still listed are ignored.
	/// </summary>
	public bool IsOnBuff(Buff.BuffType type)
	{
		foreach (Buff buff in buffs) {
			if (buff.GetType() == type) {
				if(buff.m_enable)
				{
					return true;
				}
			}			
		}

		return false;
	}

	/// <summary>
	/// Returns the same list instance the unit uses, not a copy.
	/// </summary>
	public List<Buff> GetBuffList()
	{
		return buffs;
	}


	/// <summary>
	/// Handles only the first Transparent buff: stops its blink, destroys it and fades the unit
	/// back in, to full opacity outside a bush, or to 0.5 when the unit shares the local unit's
	/// bush and is not the local unit. For remote units, buff item objects then fade in over 1 s.
	/// </summary>
	public bool RemoveTransparent()
	{
		for(int i = 0; i < buffs.Count; i++)
		{
			Buff buff = buffs[i];
			if(buff.GetType() == Buff.BuffType.Transparent)
			{
				iTween.StopByName(gameObject, "alphablink");
				buff.Destroy();
				if(bush == null)
				{
					iTween.ValueTo(gameObject, iTween.Hash("from", alpha
					                                       ,"to", 1
					                                       ,"time", 1
					                                       ,"onupdate", "OnAlphaUpdate"));
				}
					
				else if(bushId == sceneMaker.myUnit.bushId && sceneMaker.myUnit != this)
				{
					iTween.ValueTo(gameObject, iTween.Hash("from", alpha
					                                       ,"to", 0.5f
					                                       ,"time", 1
					                                       ,"onupdate", "OnAlphaUpdate"));
					SetVisible(true);
				}
				alpha = 1;
				if(dustEffect && bush == null)
				{
					dustEffect.renderer.enabled = true;
				}
				if(this != sceneMaker.myUnit)
				{
					foreach(Buff buff2 in GetBuffList())
					{
						var iBuff = buff2;
						GameObject buffObj = iBuff.GetItemObj();
						if(buffObj != null)
						{
							if(bush == null)
							{
								iBuff.SetBuffUIVisible(true);
							}
							iTween.ValueTo(buffObj, iTween.Hash("from", 0
							                                    ,"to", 1
							                                    ,"time", 1
							                                    ,"onupdate", (Action<float>)((value) =>
							                                                                 {
								if(buffObj != null)
								{
									iBuff.SetBuffUIAlpha(value);
								}
							})));
						}
					}
				}
				return true;
			}
		}
		return false;
	}
	// 조작 반전
	public void ControllerReverse(bool a)
	{
		isControlReversed = a;
	}
	//화면 반전
	public void ViewReverse(bool a)
	{
		isViewReversed = a;
		// Turns the camera 180 degrees about z while the view is reversed.
		tk2dCamera cam = GameObject.Find("/tk2dCamera").GetComponent<tk2dCamera>();
		if(isViewReversed)
		{
			cam.transform.localRotation = Quaternion.Euler(0, 0, 180);
		}
		else
		{
			cam.transform.localRotation = Quaternion.Euler(Vector3.zero);
		}
	}
	//시야 감소
	public void SightReduce(bool a)
	{
		// The fog is created only on a change from false to true and destroyed only on a change
		// from true to false, so repeated calls with the same value do nothing.
		if(!isSightReduced && a)
		{
			UnityEngine.Object fog = ObjManager.GetInst().GetObj("sightfog");
			GameObject sightFog = (GameObject)UnityEngine.Object.Instantiate(fog, Vector3.zero, Quaternion.identity);
			sightFog.transform.parent = gameObject.transform;
			sightFog.transform.localPosition = new Vector3(0,0.5f,-5.0f);
			sightFog.transform.localScale = new Vector3(18,18,1);
		}
		else if(isSightReduced && !a)
		{
                        UnityEngine.Object.Destroy(transform.FindChild ("sightfog(Clone)").gameObject);
		}
		isSightReduced = a;
	}
	//속도 감소
	public void SpeedReduce(bool a)
	{
		isSpeedReduced = a;
	}

	/// <summary>
	/// Bonuses add to one multiplier and slows multiply another, then the tagger bonus is added at
	/// the end. For example, base 2, dashing (+0.4), Acceleration 0.2 and one NetAttackSlow of 0.5
	/// give 2 × 1.6 × 0.5 = 1.6, then 1.8 for the tagger.
	/// </summary>
	protected virtual float GetSpeed()
	{
		float speed = baseSpeed;

		float speedUp = 1.0f;
		float speedDown = 1.0f;
		float taggerBonus = 0.2f;

		if(isDashing)
		{
			speedUp += dashSpeedBonus;
		}

		foreach(Buff b in buffs)
		{
			
			if(b.GetType() == Buff.BuffType.Acceleration)
			{
				speedUp+=b.m_param;
			}
			// The SpeedMinusAll_S slow applies only while SpeedReduce(true) is in effect.
			if(b.GetType() == Buff.BuffType.SpeedMinusAll_S && isSpeedReduced)
			{
				speedDown*=(1-b.m_param);
			}
			if(b.GetType() == Buff.BuffType.NetAttackSlow)
			{
				speedDown*=(1-b.m_param);
			}
			if(b.GetType() == Buff.BuffType.NetAttackFast)
			{
				speedUp+=b.m_param;
			}
			if(b.GetType() == Buff.BuffType.TransparentFast)
			{
				speedUp+=b.m_param;
			}
		}

		speed*=speedUp*speedDown;

		if (IsTagger ()) {
			speed+=taggerBonus;
		}

		return speed;
	}

	/// <summary>
	/// After each buff's time update, any buff whose m_enable is now false is removed, and the
	/// index steps back so the next buff is not skipped.
	/// </summary>
	public void UpdateBuffs(float deltaTime)
	{
		for (int i = 0; i < buffs.Count; i++) {
			Buff buff = buffs[i];

			buff.UpdateTime (this,deltaTime);

			if (!buff.m_enable) {
				buffs.Remove(buff);
				i--;
			}
		}
	}

	/// <summary>
	/// The result is clamped to [0, spMax]: with sp 58, +5 and spMax 60 the result is 60, and the
	/// gain counter still goes up.
	/// </summary>
	public void OffsetSp(float amount)
	{
		if(amount > 0)
		{
			acquireSpCount++;
		}
		sp += amount;
		sp = Mathf.Max(0, Mathf.Min (sp, spMax));
		UpdateSpBar ();
	}
	public int GetAcquireSp()
	{
		return acquireSpCount;
	}
	/// <summary>
	/// Dead units ignore HP changes; HP is clamped to [0, hpMax], and reaching 0 does not kill
	/// here, because CheckHP does that.
	/// </summary>
	public void OffsetHp(float amount)
	{
		if(isDead)	return;
		hp += amount;
		hp = Mathf.Max(0,  Mathf.Min(hp, hpMax));
		UpdateHpBar ();
		UpdateMiniHpBar ();
		UpdateStatusHpBar ();
	}

	/// <summary>
	/// When the tutorial is active, its OnCheckHp can return true to keep a unit at 0 HP alive.
	/// </summary>
	public void CheckHP()
	{
		bool checkHpFlag = false;
		if(Tutorial.GetInst().IsEnable())
		{
			checkHpFlag = Tutorial.GetInst().OnCheckHp(this);
		}

		if(hp <= 0 && !isDead && !checkHpFlag)
		{
			Die ();
			sceneMaker.GameOver(this);
		}
	}
	
	/// <summary>
	/// Grays out this unit's entry in the player list (the label and its parent's children 2 and
	/// 3), and locks movement, which together with isDead makes AnimationUpdate play the lose clip.
	/// </summary>
	private void Die()
	{
		isDead = true;
		listNameLabel.color = Color.gray;
		listNameLabel.transform.parent.GetChild (2).GetComponent<UISprite> ().color = Color.gray;
		listNameLabel.transform.parent.GetChild (3).GetComponent<UISprite> ().color = Color.gray;


		UnityEngine.Object eft1 = EffectManager.GetInst().GetParticleObj("eft_steam");
		GameObject eftObj1 = (GameObject)UnityEngine.Object.Instantiate(eft1);
		eftObj1.name = "DieBoom";
		eftObj1.transform.parent = myTransform;
		eftObj1.transform.localPosition = new Vector3(0, 0.5f, -1);
		eftObj1.transform.localScale = Vector3.one;
		if(itemBox != null)
		{
			itemBox.CloseBox();
		}
		if(bush != null)
		{
			bush.NotCollisionEvent(this);
		}
		isMovingLocked = true;
		StartCoroutine(HideCharacter());
	}

	/// <summary>
	/// After 3 s the lock is released and the death effect is removed; the local unit stays visible
	/// in gray, while other units are hidden.
	/// </summary>
	IEnumerator HideCharacter()
	{
		yield return new WaitForSeconds(3.0f);
		isMovingLocked = false;
		Transform dieEft=myTransform.FindChild ("DieBoom");
		if (dieEft!=null) {
			UnityEngine.Object.Destroy(dieEft.gameObject);
		}
		if (this == sceneMaker.myUnit) {
			SetColor(new Color(0.5f,0.5f,0.5f));
		} else {
			SetVisible(false);
		}
	}

	public float GetHp()
	{
		return hp;
	}

	private void UpdateMiniHpBar() {
		miniHpBar.Value = Mathf.Clamp01 (hp/hpMax);
	}

	private void UpdateStatusHpBar()
	{
		listHpBar.value = Mathf.Clamp01 (hp / hpMax);
	}

	public float GetHpPer()
	{
		return Mathf.Clamp01 (hp / hpMax);
	}

	private void UpdateSpBar()
	{
		// Only the local user's unit has an SP label to update.
		if (UserManager.GetInst().myUser == user) {
			float per = sp / spMax;
			statusSpBar.value = per;
			spLabel.text = (int) sp + " / " + (int) spMax;
		}
	}

	/// <summary>
	/// The tagger is a single user held by MapManager, so at most one unit returns true.
	/// </summary>
	public bool IsTagger()
	{
		return user == MapManager.GetInst().tagger;
	}

	/// <summary>
	/// The tagger gets the plain bar sprites, and other units get the "_g" variants.
	/// </summary>
	public void UpdateIconState()
	{
		if( IsTagger() )
		{
			if (UserManager.GetInst().myUser==user) {
				statusHpBar.transform.FindChild("hp_bar").GetComponent<UISprite>().spriteName = "game_hp_bar";
			}
			listHpBar.transform.parent.FindChild("hpBar").GetComponent<UISprite>().spriteName = "game_hpstatus_bar";
			hpBarSprite.transform.GetChild(0).GetComponent<tk2dClippedSprite>().SetSprite("game_character_bar");
		}
		else
		{
			if (UserManager.GetInst().myUser==user) {
				statusHpBar.transform.FindChild("hp_bar").GetComponent<UISprite>().spriteName = "game_hp_bar_g";
			}
			listHpBar.transform.parent.FindChild("hpBar").GetComponent<UISprite>().spriteName = "game_hpstatus_bar_g";
			hpBarSprite.transform.GetChild(0).GetComponent<tk2dClippedSprite>().SetSprite("game_character_bar_g");
		}
	}

	void FixedUpdate ()
	{
		// The local unit predicts its own movement every fixed step, with the fixed timestep
		// passed in milliseconds.
		if (UserManager.GetInst().myUser==user) {
			RecvSingleData (viewPos, inputDir, (int)(Time.fixedDeltaTime * 1000));
		}

		float speed = GetSpeed ();
		// moveTime is the time needed to cover startPos to viewPos at the current speed; if the
		// drawn position is more than 0.1 s of travel from viewPos, it is cut by 20% to catch up.
		float travelTime = Vector2.Distance (new Vector2 (startPos.x, startPos.y), new Vector2 (viewPos.x, viewPos.y)) / speed;

		moveTime = travelTime;

		float distance = Vector2.Distance (new Vector2 (myTransform.localPosition.x, myTransform.localPosition.y), new Vector2 (viewPos.x, viewPos.y));

		if (speed * 0.1f < distance) {
			moveTime *= 0.8f;
		}

		if (moveTime != 0) {
			// For example, a distance of 0.4 at speed 2 gives a moveTime of 0.2, so each 0.02 s
			// step adds 0.1 and the target is reached after 10 steps.
			lerpRate += (1f / moveTime) * Time.deltaTime;

			if (lerpRate > 4) {
				lerpRate = 4;
			}
		} else {
			lerpRate = 1;
		}

		// Once the network and view targets match, the factor is held in [0,1] so the unit stops
		// at the target.
		if (netPos == viewPos) {
			lerpRate = Mathf.Clamp01 (lerpRate);
		}

		// Vector3.Lerp clamps its factor to [0,1], while the manual formula does not, so remote
		// units that are not touching a wall can move past viewPos by up to 4 times the gap.
		if (UserManager.GetInst().myUser==user || isTouchingWall) {
			myTransform.localPosition = Vector3.Lerp (startPos, viewPos, lerpRate);
		} else {
			myTransform.localPosition = (1f - lerpRate) * startPos + lerpRate * viewPos;
		}

		// Depth: inside a bush the unit sits just in front of the bush; otherwise z follows world
		// y, so drawing order follows vertical position.
		if (bush) {
			myTransform.localPosition = new Vector3 (myTransform.localPosition.x, 
                                                       myTransform.localPosition.y, 
                                                       bush.trans.position.z - 1.0f);
		} else {
			myTransform.localPosition = new Vector3( myTransform.localPosition.x,
			                                myTransform.localPosition.y,
			                                myTransform.position.y - 100);
		}
		
		if(netDirObj)
		{
			UpdateNetDirObj();
		}
	}

	void LateUpdate () {}
    protected virtual void Update () { UpdateEquipEffect (); }

	public void SetStunTime(float time)
	{
		stunDuration = time;
	}
	/// <summary>
	/// The StunTimeReduce skill shortens the stun, so 3 s with 0.2 becomes 2.4 s; the effect is
	/// destroyed after that time, and TimeStamp ends the stun.
	/// </summary>
	public void Stun(float time)
	{
		isStunned = true;
		stunTimer = 0;
		float reduce = user.GetSkillValue(Skill.SkillType.StunTimeReduce,0,null);
		time -= time*reduce;

		stunDuration = time;
		SoundManager.GetSingleton ().PlayShot ("snd_stun");
		UnityEngine.Object obj = EffectManager.GetInst().GetEffectObj("stun");
		GameObject stunEft = (GameObject)UnityEngine.Object.Instantiate(obj);
		stunEft.transform.parent = gameObject.transform;
		stunEft.transform.localPosition = new Vector3(0, 1, -1);
		stunEft.transform.localScale = Vector3.one;
		UnityEngine.Object.Destroy(stunEft, stunDuration);
	}
	/// <summary>
	/// Once a second the tagger loses 1 HP unless the round is over or the unit is both locked and in
	/// the tutorial. Only the unit of user 0 advances map objects, so they tick once per second,
	/// not once per unit.
	/// </summary>
	private void SecondUpdate()
	{
		if (IsTagger() && !sceneMaker.isObserverMode) {
			if (!isMovingLocked || !Tutorial.GetInst().IsEnable()) {
				OffsetHp (-1);
			}
		}
		if (UserManager.GetInst().GetUser(0) == user) {
			sceneMaker.MapObjectTimeStamp (1.0f);
		}
	}

	private void UpdateHpBar()
	{
		if (UserManager.GetInst().myUser==user) {
			float per = hp / hpMax;
			statusHpBar.value = per;
			// HP between 0 and 1 is shown as 1, so a living unit never reads 0: hp 0.4 shows "1 /
			// 50".
			hpLabel.text = (int) ((hp>0 && hp<1)? 1:hp)+ " / "+ (int)hpMax;
		}
	}


	/// <summary>
	/// Returns 8 for mostly up, 2 for mostly down, 6 for right and 4 for left; when |y| equals |x|
	/// the horizontal code wins. A zero vector gives 0/0 = NaN, every comparison fails and the
	/// result is 0, while x = 0 with nonzero y gives an infinite ratio and so 8 or 2.
	/// </summary>
	public static int GetArrow( Vector3 dir )
	{
		int arrow = 0;
		float ratio = Mathf.Abs (dir.y/dir.x);
		if (ratio>1) {
			if (dir.y>0) {
				arrow = 8;
			} else {
				arrow = 2;
			}
		} else if (ratio>=0) {
			if (dir.x>0) {
				arrow = 6;
			} else {
				arrow = 4;
			}
		}

		return arrow;
	}

	/// <summary>
	/// Teleport: all the position fields agree and the factor is 1, so FixedUpdate leaves the unit
	/// in place.
	/// </summary>
	public void SetPosition(Vector3 a)
	{
		startPos = a;
		viewPos = a;
		myTransform.localPosition = a;
		lerpRate = 1;
		sendPos = a;
	}

	public void SetMovingLock(bool a)
	{
		isMovingLocked = a;
	}

	/// <summary>
	/// A winning tagger plays the change clip for 0.4 s first, and then the win clip.
	/// </summary>
	public void Win()
	{
		isWin = true;
		isMovingLocked = true;
		if(IsTagger())
		{
			isChanging = true;
			StartCoroutine( ChangeAniEnd() );
		}
	}

	/// <summary>
	/// Checks in order: dead and locked gives lose; win gives change or win; no direction, stun or
	/// change gives the change, stun or idle clip; anything else flips facing and walks. Every case
	/// except walking returns 0.
	/// </summary>
	public int AnimationUpdate(Vector3 dir)
	{
		int arrow = GetArrow( dir );
	        if (isDead && isMovingLocked) {
			if(!boneAnimation.IsPlaying( aniLose ))
			{
				boneAnimation.Play (aniLose);
			}
			return 0;
		}

		if (isWin) {
			if(isChanging)
			{
				if(!boneAnimation.IsPlaying( aniChange ))
				{
					boneAnimation.Play (aniChange);
				}
			}
			else if(!boneAnimation.IsPlaying( aniWin ))
			{
				boneAnimation.Play (aniWin);
			}
			return 0;
		}

		if( dir == Vector3.zero || isStunned || isChanging )
		{
			if(isChanging)
			{
				// During a change, the tagger plays aniChange and a non-tagger plays
				// aniChangeTagger.
				if(!boneAnimation.IsPlaying( aniChange ) && !boneAnimation.IsPlaying( aniChangeTagger ))
				{
					if(IsTagger())
					{
						boneAnimation.Play (aniChange);
					}
					else
					{
						boneAnimation.Play (aniChangeTagger);
					}
				}
			}
			else if(isStunned)
			{
				if(IsTagger())
				{
					if(!boneAnimation.IsPlaying( aniStunTagger ))
					{
						boneAnimation.Play (aniStunTagger);
					}
				}
				else
				{
					if(!boneAnimation.IsPlaying( aniStun ))
					{
						boneAnimation.Play (aniStun);
					}
				}
			}
			else
			{
				if(IsTagger())
				{
					if(!boneAnimation.IsPlaying( aniIdleTagger ))
					{
						boneAnimation.Play (aniIdleTagger);
					}
				}
				else
				{
					if(!boneAnimation.IsPlaying( aniIdle ))
					{
						boneAnimation.Play (aniIdle);
					}
				}
			}
			return 0;
		}
		
		if( dir.x > 0)
		{
			if(lastAnimDir.x <= 0)
			{
				// The icon's x scale marks the current facing, so each flip runs once. The label,
				// icon and HP bar get a negative scale under the flipped parent so they are not
				// mirrored.
				if(iconTransform.localScale.x != -1)
				{
					myTransform.localScale = new Vector3(-Mathf.Abs(myTransform.localScale.x),
					                             myTransform.localScale.y,
					                             myTransform.localScale.z);
					float labelScale = Mathf.Abs(nameLabelTransform.localScale.x);
					nameLabelTransform.localScale = new Vector3(-labelScale,
					                                 labelScale, 
					                                 labelScale);
					iconTransform.localScale = new Vector3(-1, 1, 1);
					iconTransform.localPosition = new Vector3(Math.Abs(iconTransform.localPosition.x), iconTransform.localPosition.y, -1);
					hpBarTransform.localScale = new Vector3(-1, 1, 1);
					if(petTransform != null)
					{
						petTransform.localPosition = new Vector3(-Mathf.Abs(petTransform.localPosition.x), petTransform.localPosition.y, petTransform.localPosition.z);
						StartCoroutine(PetMovingAni());
					}
					if(taggerIcon != null)
					{
						taggerIcon.localScale = new Vector3(-1, 1, 1);
					}
					SetBuffsScale(new Vector3(-1,1,1));
				}
			}
		}
		else if( dir.x < 0 )
		{
			if(lastAnimDir.x >= 0)
			{
				if(iconTransform.localScale.x != 1)
				{
					myTransform.localScale = new Vector3(Mathf.Abs(myTransform.localScale.x), 
					                             myTransform.localScale.y, 
					                             myTransform.localScale.z);
					float labelScale = Mathf.Abs(nameLabelTransform.localScale.x);
					nameLabelTransform.localScale = new Vector3(labelScale, 
					                                 labelScale, 
					                                 labelScale);
					hpBarTransform.localScale = Vector3.one;
					iconTransform.localScale = Vector3.one;
					iconTransform.localPosition = new Vector3(-Math.Abs(iconTransform.localPosition.x), iconTransform.localPosition.y, -1);
					if(petTransform != null)
					{
						petTransform.localPosition = new Vector3(-Mathf.Abs(petTransform.localPosition.x), petTransform.localPosition.y, petTransform.localPosition.z);
						StartCoroutine(PetMovingAni());
					}
					if(taggerIcon != null)
					{
						taggerIcon.localScale = Vector3.one;
					}
					SetBuffsScale(new Vector3(1,1,1));
				}
			}
		}
		if (IsTagger())
		{
			if (!boneAnimation.IsPlaying(aniWalkTagger))
			{
				boneAnimation.Play(aniWalkTagger);
			}
		}
		else
		{
			if (!boneAnimation.IsPlaying(aniWalk))
			{
				boneAnimation.Play(aniWalk);
			}
		}
		
		
		// Updated only on walking frames, so standing still keeps the last facing.
		lastAnimDir = dir;
		return arrow;
	}
	
	IEnumerator PetMovingAni()
	{
		float dest = 0.3f;
		// A pending pet tween with the same name is stopped before a new 1 s move to local x 0.3
		// starts.
		iTween.StopByName(petTransform.gameObject, "petArrowAni");
		yield return new WaitForSeconds(0.01f);
		iTween.MoveTo(petTransform.gameObject, iTween.Hash("name", "petArrowAni"
		                                         ,"position", new Vector3(dest, petTransform.localPosition.y, petTransform.localPosition.z)
		                                         ,"islocal", true
		                                         ,"time", 1));
	}

	private void SetBuffsScale(Vector3 vec)
	{
		foreach (Buff b in buffs) {
			b.SetScale(vec);
		}
	}

	public void SetColor(Color a)
	{
		baseColor = a;
		OnAlphaUpdate (1f);
	}

	/// <summary>
	/// Also used as an iTween onupdate callback by name. It applies baseColor with alpha a to the
	/// body, icons and bars, keeps the label's own RGB, and tints the pet with the body's mesh
	/// color.
	/// </summary>
	public void OnAlphaUpdate(float a)
	{
		boneAnimation.updateColors = true;
		boneAnimation.SetMeshColor ( new Color( baseColor.r, baseColor.g, baseColor.b, a ) );
		if( petAnimation != null )
		{
			petAnimation.updateColors = true;
			petAnimation.SetMeshColor( boneAnimation.mMeshColor );
		}
		flagIcon.color = new Color( baseColor.r, baseColor.g, baseColor.b, a );
		subIcon.color = new Color( baseColor.r, baseColor.g, baseColor.b, a );
		UpdateIconState ();
		hpBarSprite.color = new Color( baseColor.r, baseColor.g, baseColor.b, a );
		miniHpBar.clippedSpriteBar.color = new Color( baseColor.r, baseColor.g, baseColor.b, a );
		nameLabel.color = new Color( nameLabel.color.r, nameLabel.color.g, nameLabel.color.b, a );
		for (int i = 0; i < nameLabel.transform.childCount; i++) {
			tk2dTextMesh t=nameLabel.transform.GetChild(i).GetComponent<tk2dTextMesh>();
			t.color= new Color( t.color.r, t.color.g, t.color.b, a );
		}
		if (dustEffect) {
			ParticleSystem psys=dustEffect.GetComponent<ParticleSystem>();
			Color c=psys.startColor;
			c.a=a;
			psys.startColor=c;
		}

		SetEffectsAlpha(a);
	}
	
	/// <summary>
	/// Hiding applies to every part, but showing leaves the dust and buff item UI hidden while the
	/// unit is transparent.
	/// </summary>
	public void SetVisible(bool a)
	{
		characterObj.renderer.enabled = a;
		if(petGameObject != null)
		{
			petGameObject.renderer.enabled = a;
		}
		nameLabel.renderer.enabled = a;
		for (int i = 0; i < nameLabel.transform.childCount; i++) {
			tk2dTextMesh t=nameLabel.transform.GetChild(i).GetComponent<tk2dTextMesh>();
			t.renderer.enabled = a;
		}
		hpBarSprite.renderer.enabled = a;
		miniHpBar.clippedSpriteBar.renderer.enabled = a;
		flagIcon.renderer.enabled = a;
		subIcon.renderer.enabled = a;
		
		if(dustEffect)
		{
			if(!a || !IsOnTransparent())
			{
				dustEffect.renderer.enabled = a;
			}
		}
		ShowEffects(a);
		foreach(var buff in GetBuffList())
		{
			if(buff.GetItemObj() != null)
			{
				if(!a || !IsOnTransparent())
				{
					buff.SetBuffUIVisible(a);
				}
			}
		}
	}

	/// <summary>
	/// tagReason 0 and 2 allow skills that cancel the stun, and reason 0 may also add a ChangeNotMe
	/// buff; TaggerCheck sets reason 1, which always stuns.
	/// </summary>
	public virtual void TagMe()
	{
		RemoveTransparent ();
		bool skipStun = false;
		if( tagReason == 0 )
		{
			float stunImmune = user.GetSkillValuePer(Skill.SkillType.TaggerStunInvalidity,0,null);
			if( stunImmune > 0 )
			{
				skipStun = true;
			}
			float changeOther = user.GetSkillValuePer(Skill.SkillType.FirstTaggerChangeOther,0,null);
			if( changeOther > 0 )
			{
				Buff changeBuff = new Buff(this,Buff.BuffType.ChangeNotMe);
				AddBuff( changeBuff );
			}
		}
		else if( tagReason == 2 )
		{
			float changeStunImmune = user.GetSkillValuePer(Skill.SkillType.ChangeTaggerStunInvalidity,0,null);
			if( changeStunImmune > 0 )
			{
				skipStun = true;
			}
		}

		if( !skipStun )
		{
			float stunTime = 3f;
			Stun(stunTime);
		}
		isChanging = true;
		StartCoroutine( ChangeAniEnd() );
		// The tagger is set on MapManager before UpdateIconState, because IsTagger reads it.
		MapManager.GetInst().SetTagger(user);
		UpdateIconState ();

		if(user == UserManager.GetInst().myUser)
		{
			sceneMaker.SetTentColor(Color.red);
		}

		sceneMaker.TaggerChanged(this);

		UnityEngine.Object obj = EffectManager.GetInst().GetEffectObj("taggerIcon");
                GameObject iconObj = (GameObject)UnityEngine.Object.Instantiate(obj);
		iconObj.transform.parent = gameObject.transform;
		iconObj.transform.localPosition = new Vector3(0, 1.5f, -1);
		iconObj.transform.localScale = Vector3.one;
		taggerIcon = iconObj.transform;
		taggerIcon.localScale = transform.localScale;
		taggerIcon.GetChild(0).GetComponent<tk2dTextMesh>().font = LanguageManager.GetInst().GetTk2dFontData();
		taggerIcon.GetChild(0).GetComponent<tk2dTextMesh>().text = LanguageManager.GetInst().GetText ("TAGGER");
		for (int i = 0; i < taggerIcon.GetChild (0).childCount; i++) {
			taggerIcon.GetChild(0).GetChild(i).GetComponent<tk2dTextMesh>().font = LanguageManager.GetInst().GetTk2dFontData();
			taggerIcon.GetChild(0).GetChild(i).GetComponent<tk2dTextMesh>().text = LanguageManager.GetInst().GetText ("TAGGER");
		}
		// The "TAGGER" label bobs 0.15 up and down every 0.2 s, starts fading after 3 s over 0.5
		// s, and is then destroyed.
		iTween.MoveTo(iconObj, iTween.Hash("position", new Vector3(0, 1.65f, -1)
		                                   ,"time", 0.2f
		                                   ,"looptype", iTween.LoopType.pingPong
		                                   ,"easetype", iTween.EaseType.easeInOutSine
		                                   ,"islocal", true
		                                   ));
		iTween.ValueTo(iconObj, iTween.Hash("from", 1
		                                    ,"to", 0
		                                    ,"delay", 3f
		                                    ,"time", 0.5f
		                                    ,"onupdate", (Action<float>)((value) => {
			if(iconObj != null)
			{
				var sprite = iconObj.GetComponent<tk2dSprite>();
				Color color = sprite.color;
				color.a = value;
				sprite.color = color;

				tk2dTextMesh textMesh = iconObj.transform.GetChild(0).GetComponent<tk2dTextMesh>();
				Color textColor = textMesh.color;
				textColor.a = value;
				textMesh.color = textColor;

				for (int i = 0; i < iconObj.transform.GetChild (0).childCount; i++) {
					textMesh = iconObj.transform.GetChild(0).GetChild(i).GetComponent<tk2dTextMesh>();
					textColor = textMesh.color;
					textColor.a = value;
					textMesh.color = textColor;
				}
			}
		})
		                                    ,"oncomplete", (Action<object>)((obj2) => {
			if(iconObj != null)
			{
				UnityEngine.Object.Destroy(iconObj);
				taggerIcon = null;
			}
		})));
		sceneMaker.NoticeText(this, LanguageManager.GetInst().GetText ("TAGGERNOTICE"));
	}

	/// <summary>
	/// Acts on the two units passed in, not on this one. In the tutorial the tag is handed to
	/// Tutorial; otherwise the target loses HP from the tagger's TagHpReduce skill, becomes tagger,
	/// and the old tagger's icons are refreshed after the role has moved.
	/// </summary>
	public virtual void ChangeTagger(Unit tagger, Unit target)
	{
		tagger.isChanging = true;
		tagger.StartCoroutine(tagger.ChangeAniEnd());
		if( tagger.user == UserManager.GetInst().myUser )
		{
			sceneMaker.SetTentColor(Color.black);
		}

		if (Tutorial.GetInst ().IsEnable ()) {
			Tutorial.GetInst ().TagEvent (tagger, target);
		} else {
			float hpReduce = tagger.user.GetSkillValuePer (Skill.SkillType.TagHpReduce, 0, target);
			target.OffsetHp (-hpReduce);
			target.TagMe ();
			tagger.UpdateIconState ();
			if (tagger.IsOnTransparent()) {
				tagger.RemoveTransparent();
			}
		}
	}
	/// <summary>
	/// Ends the 0.4 s change window that AnimationUpdate and Win depend on.
	/// </summary>
	IEnumerator ChangeAniEnd()
	{
		yield return new WaitForSeconds(0.4f);

		isChanging = false;
	}

	/// <summary>
	/// Only a tagger that is alive and not stunned can tag. The first other living unit within 0.5
	/// of netPos, in units order, becomes the target, and at most one tag happens per call.
	/// </summary>
	public virtual void TaggerCheck()
	{
		if (!sceneMaker)           return;
		if(isDead)
		{
			return;
		}
		if( IsTagger()==true && !isStunned)
		{
			foreach(GameObject obj in sceneMaker.units)
			{
				Unit unit = obj.GetComponent<Unit>();
				if( user != unit.user )
				{
					if( Vector3.Distance(netPos, unit.netPos) < 0.5f )
					{
						if(!unit.isDead)
						{
							unit.tagReason = 1;
							ChangeTagger (this, unit);
							break;
						}
					}
				}
			}
		}
	}

	private Vector3 ObjCollisionWallCheck(Vector3 a)
	{
		return a;
	}

	/// <summary>
	/// Scans tile prefabs on the Object layer within 2 units of netPos (squared distance under 4).
	/// Objects that ignore collision hit when they share netPos's iso tile; others hit when their
	/// enabled collider contains netPos. The first hit's CollisionEvent returns the adjusted
	/// position and ends the scan, and nearby objects that are not hit get NotCollisionEvent. Only
	/// objects whose cache has a collider reach these checks.
	/// </summary>
	public virtual Vector3 ObjCollisionCheck(Vector3 a)
	{
		if (isDead) {
			return a;
		}

		int tileX = 0;
		int tileY = 0;
		int layer = 0;
		int myTileX = 0;
		int myTileY = 0;
		int objTileX = 0;
		int objTileY = 0;
		
		GameObject obj = null;
		for (int b = 0; b < tileMap.GetTilePrefabsListCount (); b++) {
			tileMap.GetTilePrefabsListItem(b, out tileX, out tileY, out layer, out obj);
			if (obj == null)
				continue;
			
			Transform o = obj.transform;
			
			float dx = netPos.x - o.position.x;
			float dy = netPos.y - o.position.y;
			if (layer == (int)BlockType.Object && dx*dx + dy*dy < 4)
			{
				ObjManager.ObjCache cache = ObjManager.GetInst().GetObjCache (obj);
				if (obj != null) {
					if (cache.collider != null || cache.objBase.isDontCollision) {
						if (cache.collider != null) {
							ObjBase objBase = cache.objBase;
							Vector3 point = netPos;
							bool isCollision = false;
							if (objBase.isDontCollision) {
								MapManager.GetInst().GetIsoTilePos(o.position, out objTileX, out objTileY);
								MapManager.GetInst().GetIsoTilePos(netPos, out myTileX, out myTileY);
								if (objTileX==myTileX && objTileY==myTileY) {
									isCollision = true;
								}
							}
							else if( cache.collider.enabled && cache.collider.OverlapPoint(point) )
							{
								isCollision = true;
							}
							
							if (isCollision) {
								a = objBase.CollisionEvent (b, tileX, tileY, this, a);
								return a;
							}
							objBase.NotCollisionEvent(this);
						}
					}
				}
			}
		}
		
		return a;
	}

	public virtual Vector3 CollisionCheck(Vector3 a, float speed, float time, float step, bool _animation)
	{
		int tileX = 0;
		int tileY = 0;

		// A locked unit tests a zero direction, so it stays at startPos.
		if (isMovingLocked) {
			a = Vector3.zero;
		}
		
		Vector3 nextPos = Vector3.zero;
		// Steps along the direction in slices of step seconds and stops at the first wall tile.
		// The count is the ceiling of time/step, so time 0.25 with step 0.1 runs 3 slices and
		// tests 0.3 s of travel.
		for (int i = 0; i < time / step; i++) {
			nextPos = startPos + a * speed * (step * (i+1));
			MapManager.GetInst().GetIsoTilePos(nextPos, out tileX, out tileY);
			int tile = tileMap.GetTile(tileX, tileY, MapManager.BLOCK_LAYER);
			
			if (tile == MapManager.GetInst().wallId) {
				break;
			}
		}

		int wallTile = MapManager.GetInst().wallId;
		Vector3 slideDir = new Vector3(a.x, a.y, a.z);
		Vector3 slideDirNorm = new Vector3(a.x, a.y, a.z);
		Vector3 normal = Vector3.zero;
		Vector3 tangent = Vector3.zero;
		bool _adjustment = false;
		// On body contact the direction is projected onto the wall normal and tried again; if that
		// also collides, the tangent is tried; if that fails as well, the unit stays at viewPos.
		if (mapManager.IsCollisionIsoBody(startPos, nextPos, slideDir, out normal, out tangent))
		{
			//if i touch wall,
			isTouchingWall = true;
			normal.Normalize();
			float dot = Vector3.Dot(slideDir, normal);
			
			slideDir = normal * dot;
			slideDirNorm = Vector3.Normalize(slideDir);
			
			// adjust again, because i touched wall
			if(slideDir.sqrMagnitude > 0.1f)
			{
				_adjustment = true;
			}
			// Tripling the vector and then clamping each component to the normalized vector gives
			// a unit vector when the length is over 1/3, and three times the vector otherwise:
			// length 0.5 becomes 1, and 0.2 becomes 0.6.
			slideDir *= 3;
			if(Mathf.Abs(slideDir.y) > Mathf.Abs(slideDirNorm.y))
			{
				slideDir.y = slideDirNorm.y;
			}
			if(Mathf.Abs(slideDir.z) > Mathf.Abs(slideDirNorm.z))
			{
				slideDir.z = slideDirNorm.z;
			}
			if(Mathf.Abs(slideDir.x) > Mathf.Abs(slideDirNorm.x))
			{
				slideDir.x = slideDirNorm.x;
			}
			
			for (int i = 0; i < time / step; i++) {
				
				nextPos = startPos + slideDir * speed * (step * (i + 1) );
				mapManager.GetIsoTilePos(nextPos, out tileX, out tileY);
				int tile = tileMap.GetTile(tileX, tileY, MapManager.BLOCK_LAYER);

				if (tile == wallTile)		break;
			}
			
			if (mapManager.IsCollisionIsoBody (startPos, nextPos, slideDir, out normal, out tangent))
			{
				tangent.Normalize();
				slideDir = tangent;
				slideDirNorm = Vector3.Normalize(slideDir);
				_adjustment = false;
				slideDir *= 3;
				if(Mathf.Abs(slideDir.y) > Mathf.Abs(slideDirNorm.y))
				{
					slideDir.y = slideDirNorm.y;
				}
				if(Mathf.Abs(slideDir.z) > Mathf.Abs(slideDirNorm.z))
				{
					slideDir.z = slideDirNorm.z;
				}
				if(Mathf.Abs(slideDir.x) > Mathf.Abs(slideDirNorm.x))
				{
					slideDir.x = slideDirNorm.x;
				}
				
				for (int i = 0; i < time / step; i++) {
					
					nextPos = startPos + slideDir * speed * (step * (i + 1) );
					mapManager.GetIsoTilePos(nextPos, out tileX, out tileY);
					int tile = tileMap.GetTile(tileX, tileY, MapManager.BLOCK_LAYER);

					if (tile == wallTile)			break;
				}
				
				if (mapManager.IsCollisionIsoBody (startPos, nextPos, slideDir, out normal, out tangent) )
				{
					nextPos = viewPos;
					slideDir = Vector3.zero;
				}
			}
		}
		
		if (_animation)
		{
			if (_adjustment)
			{
				AnimationUpdate (slideDir);
			} else {
				AnimationUpdate (a);
			}
		}

		return nextPos;
	}

	protected virtual void SpecialSkill1()
	{
	}

	/// <summary>
	/// secondTimer keeps its remainder (1.05 becomes 0.05), and at most one SecondUpdate runs per
	/// call. CheckHP runs last, so HP lost earlier in this tick is already counted.
	/// </summary>
	public virtual void TimeStamp(float deltaTime)
	{
		secondTimer += deltaTime;
		if ( secondTimer>1 ) {
			SecondUpdate();
			secondTimer--;
		}
		
		if(isStunned)
		{
			stunTimer += deltaTime;
			if(stunTimer > stunDuration)
			{
				isStunned = false;
				stunTimer = 0;
			}
		}
		
		UpdateEffectsTime(deltaTime);
		
		CheckHP ();
	}
	
	protected virtual void PreSkillProcess()
	{}

	/// <summary>
	/// NormalSkill is the dash. Dust starts when a dash begins with SP left and stops on release,
	/// empty SP, no direction or stun; a remote unit in a bush or transparent keeps the dust
	/// hidden.
	/// </summary>
	public void NormalSkill(Vector3 a, bool b, float deltaTime)
	{
		if( !isDashing && b && a != Vector3.zero && !isStunned )
		{
			if(sp > 0)
			{
				if(dustEffect == null)
				{
					UnityEngine.Object eft = EffectManager.GetInst().GetParticleObj("eft_dust");
					GameObject eftObj = (GameObject)UnityEngine.Object.Instantiate(eft);
					eftObj.transform.parent = myTransform;
					eftObj.transform.localPosition = new Vector3 (0,0,0.1f);
					eftObj.transform.localScale = Vector3.one;
					dustEffect = eftObj;
				}
				dustEffect.GetComponent<ParticleSystem>().Play();
				if(bush != null || IsOnTransparent())
				{
					if(this != sceneMaker.myUnit)
						dustEffect.renderer.enabled = false;
				}
			}
		}
		else if( isDashing && !b )
		{
			if(dustEffect)
			{
				dustEffect.GetComponent<ParticleSystem>().Stop();
			}
		}
		else if( sp <= 0  || a == Vector3.zero || isStunned )
		{
			if(dustEffect)
			{
				dustEffect.GetComponent<ParticleSystem>().Stop();
			}
		}
		// isDashing is recomputed on every call, and GetSpeed reads it afterwards. At 3 SP per 0.1
		// s, 60 SP lasts about 2 s of dash.
		isDashing = false;
		if( sp > 0 && b && a != Vector3.zero && !isStunned )
		{
			isDashing = true;
			spDrainTimer += deltaTime;
			if( spDrainTimer > 0.1f )
			{
				spDrainTimer -= 0.1f;
				OffsetSp(-3);
			}
		}
	}

	/// <summary>
	/// block이펙트를 보이게 한다.
	/// </summary>
	/// <param name="a">display name</param>
	/// <param name="time">스킬 적용 시간</param>
	public void AddEffect(string a, Vector3 localPos, float time, bool refresh)
	{
		// A new effect is created once per name and hidden for remote units that are transparent
		// or in a bush.
		if (!effects.ContainsKey (a)) {
			UnityEngine.Object obj = EffectManager.GetInst().GetEffectObj(a);
			GameObject effectObj = (GameObject)UnityEngine.Object.Instantiate(obj);
			effectObj.transform.parent = gameObject.transform;
			effectObj.transform.localPosition = localPos;
			effectObj.transform.localScale = Vector3.one;
			EffectManager.EffectProp e = new EffectManager.EffectProp ();
			e.eff_time_left = time;
			e.eff_ani = effectObj.GetComponent<SmoothMoves.BoneAnimation> ();
			e.eff_name = a;
			if (this != sceneMaker.myUnit) {
				if (IsOnTransparent () || bush != null) {
					effectObj.renderer.enabled = false;
				}
			}
			effects.Add (a, e);
		}

		EffectManager.EffectProp ef = effects [a];
		// With refresh, the longer remaining time wins (2 s left and time 5 gives 5); without
		// refresh, time replaces the remaining time.
		if (refresh) {
			ef.eff_time_left = Mathf.Max(ef.eff_time_left, time);
		} else {
			ef.eff_time_left = time;
		}
	}
	
	protected void ShowEffects(bool a)
	{
		foreach(var ef in effects)
		{
			ef.Value.eff_ani.renderer.enabled = a;
		}
	}

	protected void SetEffectsAlpha(float a)
	{
		foreach(var ef in effects)
		{
			ef.Value.eff_ani.SetMeshColor( new Color( baseColor.r, baseColor.g, baseColor.b, a) );
		}
	}

	//time update for block object
	public void UpdateEffectsTime(float deltaTime)
	{
		float blinkTime = 1.00f;
		List<string> list = new List<string>();
		foreach (var ef in effects)
		{
			ef.Value.eff_time_left = ef.Value.eff_time_left - deltaTime;
			// In its last second an effect starts a named ping-pong tween between 1 and 0.25 every
			// 0.2 s, which calls SetEffectsAlpha and so sets alpha on every effect of the unit.
			if(ef.Value.eff_time_left <= blinkTime && !ef.Value.is_blinking)
			{
				ef.Value.is_blinking = true;
				iTween.ValueTo(gameObject, iTween.Hash("name", "blink:"+ef.Value.eff_name
				                                       ,"from", 1f
				                                       ,"to", 0.25f
				                                       ,"time", 0.2f
				                                       ,"onupdate", "SetEffectsAlpha"
				                                       ,"looptype", "pingpong"));
			}
			if(ef.Value.eff_time_left <= 0)
			{
				iTween.StopByName(gameObject, "blink:"+ef.Value.eff_name);
				// Expired names are collected and removed after the loop, because removing from a
				// Dictionary during foreach throws.
				list.Add(ef.Key);
                          	UnityEngine.Object.Destroy (ef.Value.eff_ani.gameObject);
			}
		}
		foreach (var l in list) {
			effects.Remove (l);
		}
	}

	/// <summary>
	/// Also refills HP; the bars are not refreshed here.
	/// </summary>
	public void SetHpMax(float a)
	{
		hpMax = a;
		hp = hpMax;
	}

	public float GetHpMax()
	{
		return hpMax;
	}

	public void SetLockItemUse(bool locked)
	{
		isItemUseLocked = locked;
	}

	protected virtual void ItemUse()
	{
		// Stunned or locked units cannot use items. The held item is applied to this unit through
		// AddBuff, with the tutorial told first.
		if(isStunned || isItemUseLocked)
		{
			return;
		}
		if(netDirObj != null)
		{
                        UnityEngine.Object.Destroy(netDirObj);
		}
		if(heldItem != null)
		{
			if (Tutorial.GetInst ().IsEnable ()) {
				Tutorial.GetInst ().ItemUse (this, heldItem);
			}
			AddBuff(heldItem);
			heldItem = null;
			if(this == sceneMaker.myUnit)
			{
				UISprite sprite = GameObject.Find ("/UI Root/Panel1/itemUseBtn/itemImg").GetComponent<UISprite> ();
				sprite.enabled = false;
			}
		}
	}

	public virtual void EatItem(Buff item)
	{
		// Any item already held is replaced; only the local unit updates the button image and gets
		// the NetAttack aiming arrow.
		heldItem = item;
		if( this == sceneMaker.myUnit )
		{
			UISprite sprite = GameObject.Find ("/UI Root/Panel1/itemUseBtn/itemImg").GetComponent<UISprite> ();
			if(sprite)
			{
				sprite.spriteName = item.m_eqImage;
				sprite.enabled = true;
			}
			StartCoroutine(sceneMaker.PlayItemEatAni());
			if(netDirObj != null)
			{
                                UnityEngine.Object.Destroy(netDirObj);
			}
			if(item.GetType() == Buff.BuffType.NetAttack)
			{
                                UnityEngine.Object obj = ItemManager.GetInst ().GetItemObj ("aitem_net_direction");
                                GameObject arrowObj = (GameObject)UnityEngine.Object.Instantiate(obj);
				arrowObj.transform.localScale = Vector3.one;
				netDirObj = arrowObj;
				UpdateNetDirObj();
			}
		}
	}
	
	public void UpdateNetDirObj()
	{
		if(!netDirObj)	return;
		// Vector2.Angle is unsigned, so the sign comes from lookDir.x: (1,0) gives 90 and (-1,0)
		// gives -90, measured from straight down. The arrow sits 0.6 above the unit and 0.65 along
		// lookDir.
		float a = Vector2.Angle(new Vector2(lookDir.x, lookDir.y), new Vector2(0, -1));
		if(lookDir.x < 0)
		{
			a *= -1;
		}
		netDirObj.transform.localRotation = Quaternion.AngleAxis(a,Vector3.forward);
		netDirObj.transform.localPosition = myTransform.localPosition + new Vector3(0, 0.6f, -1) + lookDir.normalized*0.65f;
	}
	
	public float GetNetDeltaTime()
	{
		return netDeltaTime;
	}

	/// <summary>
	/// Local prediction: 20 ms becomes 0.02 s, and the whole time is tested in one collision step.
	/// Stun leaves viewPos unchanged, and the interpolation restarts from the drawn position.
	/// </summary>
	public void RecvSingleData(Vector3 pos, Vector3 a, int deltaMs)
	{
		startPos = pos;
		sendPos = pos;
		a.Normalize ();
		moveDir = a;
		float deltaTime = deltaMs / 1000.0f;
		
		if( a != Vector3.zero )
		{
			lookDir = a;
		}

		PreSkillProcess();
		float speed = GetSpeed ();
		moveTime = deltaTime;

		Vector3 result = Vector3.zero;

		result = CollisionCheck (moveDir, speed, deltaTime, deltaTime, true);

                result = ObjCollisionWallCheck (result);
		
		if (!isStunned) {
			viewPos = result;
		}
		float distance = Vector2.Distance (new Vector2 (myTransform.localPosition.x, myTransform.localPosition.y), new Vector2 (viewPos.x, viewPos.y));

		lastMoveTime = moveTime;
		
		moveTime = distance / speed;
		lerpRate = 0;
		startPos = myTransform.localPosition;
	}
	
	public void RecvNetPos (Vector3 a, Vector3 b, bool normalA, bool SpecialA, bool itemUse, int deltaMs)
	{
		// The wall flag is cleared each tick so only this tick's collision can set it.
		netPos = a;
		isTouchingWall = false;
		float deltaTime = deltaMs / 1000.0f;
		netDeltaTime = deltaTime;

		if (b != Vector3.zero) {
			lastNetDir = b;
		}

		netDir = b;

		if (itemUse) {
			ItemUse();
		}

		// The dash runs before GetSpeed so it changes this tick's speed, and TimeStamp runs before
		// it so a stun ending now is already applied.
		NormalSkill (b, normalA, deltaTime);

		if (SpecialA) {
			SpecialSkill1();
		}

		TimeStamp (deltaTime);

		float speed = GetSpeed ();

		Vector3 result = Vector3.zero;
		// startPos is moved to the network position so that the checkpoint and collision checks
		// work from it, and it is restored afterwards.
		Vector3 prevStartPos = Vector3.zero + startPos;

		bool _inter = false;
		if (UserManager.GetInst().myUser!=user) {
			_inter = true;
			viewPos = a;
		}

		startPos = a;
		
		if (mapManager == null) {
			print ("Fuck!!");
		}
		mapManager.CheckPointCheck (this);

		result = CollisionCheck (b, speed, deltaTime, 0.1f, _inter);

		result = ObjCollisionCheck (result);

		startPos = prevStartPos;

		// Remote units get a new target and interpolate from where they are drawn; the local unit
		// keeps its predicted target and sends its state instead.
		if (UserManager.GetInst().myUser!=user) {
			if (!isStunned) {
				viewPos = result;
			}
			
			float distance = Vector2.Distance (new Vector2 (myTransform.localPosition.x, myTransform.localPosition.y), new Vector2 (viewPos.x, viewPos.y));
			
			moveTime = distance / speed;
			
			lerpRate = 0;
			startPos = myTransform.localPosition;
		}

		if (UserManager.GetInst().myUser==user) {
			SendMovingData();
		}
	}
	
	private void _TempKeyController()
	{
		// For the local user, W/S set y and A/D set x to ±1, with signs swapped while controls are
		// reversed.
		if(UserManager.GetInst().myUser!=user)	return;
		inputDir = Vector3.zero;
		if( !isControlReversed )
		{
			if( Input.GetKey(KeyCode.W) )
			{
				inputDir.y = 1;
			}
			else if( Input.GetKey(KeyCode.S) )
			{
				inputDir.y = -1;
			}
		}
		else if( Input.GetKey(KeyCode.W) )
		{
			inputDir.y = -1;
		}
		else if( Input.GetKey(KeyCode.S) )
		{
			inputDir.y = 1;
		}
		if( !isControlReversed )
		{
			if( Input.GetKey(KeyCode.A) )
			{
				inputDir.x = -1;
			}
			else if( Input.GetKey(KeyCode.D) )
			{
				inputDir.x = 1;
			}
		}
		else if( Input.GetKey(KeyCode.A) )
		{
			inputDir.x = 1;
		}
		else if( Input.GetKey(KeyCode.D) )
		{
			inputDir.x = -1;
		}
	}
	
	public void SendMovingData()
	{
		// Builds an object with api "sync" and a nested ref/share object holding skill1, skill2,
		// itemUse, pos [x,y] and dir [x,y]. In the tutorial or single play it goes to Tutorial,
		// otherwise to MatchServer.
		JsonObjectCollection x = new JsonObjectCollection();
		x.Add(new JsonStringValue("api", "sync"));
		
		JsonObjectCollection root = new JsonObjectCollection("ref");
		
		JsonObjectCollection rootO = new JsonObjectCollection("share");
		bool skill1Pressed = sceneMaker.skillButton.state == UIButtonColor.State.Pressed;
		rootO.Add(new JsonBooleanValue("skill1", skill1Pressed));
		rootO.Add(new JsonBooleanValue("skill2", skill2Pressed));
		rootO.Add(new JsonBooleanValue("itemUse", itemUsePressed));
		
		JsonArrayCollection posArray = new JsonArrayCollection("pos");
		posArray.Add(new JsonNumericValue(sendPos.x));
		posArray.Add(new JsonNumericValue(sendPos.y));
		rootO.Add(posArray);
		
		JsonArrayCollection dirArray = new JsonArrayCollection("dir");
		dirArray.Add(new JsonNumericValue(moveDir.x));
		dirArray.Add(new JsonNumericValue(moveDir.y));
		rootO.Add(dirArray);
		root.Add(rootO);
		x.Add(root);
		if( Tutorial.GetInst().IsEnable() || PlayerManager.GetInst().IS_SINGLE_PLAY )
		{
			Tutorial.GetInst().RecvMovingData(rootO);
		}
		else
		{
			MatchServer.GetInst ().Send (x.ToString());
		}
		
		// skill2 and itemUse are one-shot flags, cleared after each send so a press is reported
		// once; skill1 is read from the button state each time.
		skill2Pressed = false;
		itemUsePressed = false;
	}
}
