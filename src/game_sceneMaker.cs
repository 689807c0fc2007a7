/*
 * Runs one match scene. Start spawns a unit for every user in UserManager, wires each to its name
 * slot, hp bar, shadow and start tile, and points the camera at the local unit. MsgProcess takes
 * one packet of unit states and advances everything by a fixed 0.1: it applies each unit's
 * position and action flags, advances AI and buffs, passes the tag on when a unit scores or
 * leaves, and drives the start countdown through TimeStamp. Update stays idle until UnitReadyed
 * has counted enough ready units. GameOver ranks each unit that goes out, and the result panels,
 * reward request and return to the lobby follow from the buttons.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Json;
using UnityEngine;
using UnityEngine.Cloud.Analytics;

/// <summary>
/// The gameUIIDNames and gameUIHPBars arrays are indexed by user order in Start, so each needs at
/// least as many entries as there are users.
/// </summary>
public class game_sceneMaker : MonoBehaviour
{
    /// <summary>
    /// Unit objects in the order users were spawned; RandomPickTagger, ChangeTagger and GameOver
    /// read it, and this class never removes entries, so units that are out stay and are skipped by
    /// their isDead checks.
    /// </summary>
    public List<GameObject> units = new List<GameObject>();
    /// <summary>
    /// The unit of UserManager's myUser, set in Start; MsgProcess, GameOver and OnApplicationPause
    /// read it, so they rely on Start having run.
    /// </summary>
    public Unit myUnit;
    public UIPanel resultObjects;
    public UIButton resultOkButton;
    public UISprite countDown;
    /// <summary>
    /// Time left before the notice text and caller name hide; NoticeBoxArrived sets it to 2 and
    /// TimeStamp counts it down by the 0.1 tick step, not by frame time.
    /// </summary>
    private float deltaCd;
    /// <summary>
    /// Becomes true in GameOver once only one unit is alive and is never reset in this class; it
    /// makes the result OK button leave the room and hides observerBtn.
    /// </summary>
    public bool isObserverMode;
    public GameObject boardNotice;
    public UILabel boardNotice_lb;
    /// <summary>
    /// Tick time accumulated toward the next countdown step; reset to 0 on each step.
    /// </summary>
    private float countDownCd;
    public UILabel[] gameUIIDNames;
    public UIProgressBar[] gameUIHPBars;
    /// <summary>
    /// Text held between NoticeText and NoticeBoxArrived, which shows it once the slide-in ends.
    /// </summary>
    private string boardText;
    public GameObject continueEndPanel;
    public GameObject commentRoot;
    public GameObject commentOwner;
    public GameObject[] boardEquipExplain;
    /// <summary>
    /// First-in, first-out list of EquipmentOwn or ReadyItem objects waiting for a free board in
    /// boardEquipExplain; index 0 is played first.
    /// </summary>
    private List<object> queEquipExplain;
    public GameObject textPanelGameReady;
    public GameObject equipExplainBox;
    /// <summary>
    /// Set by GameOver when no humans remain, or by MsgProcess when only one human user is left
    /// after an exit; MsgProcess consumes it at the end of a tick.
    /// </summary>
    private bool bsceneOver;
    private UILabel commentCallerName;
    public UISprite tentSprite;
    // The dash button; the local unit sends it as held while it is pressed.
    public UIButton skillButton;
    // The tutorial's notice panel and guide popups (driven by Tutorial).
    public GameObject _tutorialNoticeUI;
    public GameObject popupGuideR;
    public GameObject popupTouch;
    /// <summary>
    /// Unit whose id and font the notice board shows next to the text.
    /// </summary>
    private Unit commentCaller;
    /// <summary>
    /// Makes the first SendMovingData happen once: either in Start for the tutorial or
    /// IS_SINGLE_PLAY, or on the first MsgProcess.
    /// </summary>
    private bool bMovingDataSent;
    private bool isStart;
    /// <summary>
    /// Read by ChangeTagger; when true the skill and DefenceChange item checks are skipped.
    /// MsgProcess sets it for each scoring unit before calling ChangeTagger.
    /// </summary>
    private bool bSkipTagDefence;
    /// <summary>
    /// Makes the OK panel's button go to the lobby instead of just closing, and stops Update from
    /// starting CheckDisconnected twice.
    /// </summary>
    private bool bDisconnected;
    /// <summary>
    /// Gate for Update: nothing runs there until UnitReadyed has counted enough units.
    /// </summary>
    private bool bmatchingPacketUnitConnected;
    private int unitReadyCnt;
    /// <summary>
    /// Unit objects keyed by user m_srl, the id the tick packet entries and MapManager's tagger are
    /// looked up by.
    /// </summary>
    private Dictionary<string, GameObject> dicIDUnit = new Dictionary<string, GameObject>();
    /// <summary>
    /// Countdown value: 3, 2 and 1 show number sprites, 0 shows go, and -1 means the match is
    /// running; AddEquipExplain waits for -1.
    /// </summary>
    private int sec = 3;
    /// <summary>
    /// Builds the match from UserManager's users; slot i of gameUIIDNames and gameUIHPBars goes to
    /// user i, while the spawn tile comes from user.index.
    /// </summary>
    private void Start()
    {
        // Only a muteBgm pref of 0, or none stored, swaps the lobby music for the in-game track.
        if (PlayerPrefs.GetInt("muteBgm", 0) == 0)
        {
            SoundManager.GetSingleton().Stop("bgm_outgame");
            SoundManager.GetSingleton().Play("bgm_ingame", true);
        }

        // The caller-name label is taken as the second child of boardNotice, so the notice
        // object's child order matters.
        commentCallerName = boardNotice.transform.GetChild(1).GetComponent<UILabel>();

        bMovingDataSent = false;
        boardNotice_lb.enabled = false;
        commentCallerName.enabled = false;
        this.queEquipExplain = new List<object>();
        BushManager.Destroy();
        PlayerManager.GetInst().ClearSpecialItem();
        // A fresh copy of the map prefab is spawned and its tile map stored in MapManager before
        // any unit is made, since each unit is given that tile map below.
        GameObject mapObj = UnityEngine.Object.Instantiate(MapManager.GetInst().mapObj, Vector3.zero, Quaternion.identity) as GameObject;
        MapManager.GetInst().tileMap = mapObj.GetComponent<tk2dTileMap>();
        
        // Every name slot's parent, which also holds the flag, starts hidden; only slots that get
        // a user are shown again.
        foreach (UILabel n in this.gameUIIDNames)
        {
            n.transform.parent.gameObject.SetActive(false);
        }

        for (int i = 0; i < UserManager.GetInst().GetUserCount(); ++i)
        {
            User user = UserManager.GetInst().GetUser(i);
            gameUIIDNames[i].transform.parent.gameObject.SetActive(true);
            gameUIIDNames[i].ambigiousFont = LanguageManager.GetInst().GetNguiFontDataByUser(user);
            gameUIIDNames[i].text = user.id;
            var flagName = user.country;
            // A country with no flag sprite falls back to game_flag_none.
            if (!SubUtil.IsExistFlag(flagName))
            {
                flagName = "none";
            }

            gameUIIDNames[i].transform.parent.FindChild("country").GetComponent<UISprite>().spriteName = "game_flag_" + flagName;

            UnityEngine.Object charObj = CharManager.GetInst().GetCharObj(user.charOwn.GetChar().GetName());
            GameObject unitObj = UnityEngine.Object.Instantiate(charObj) as GameObject;
            if (user.isAI)
            {
                // DestroyImmediate rather than Destroy: Destroy waits until the end of the frame,
                // so GetComponent<Unit> below would still find the prefab's Unit instead of the
                // new ComUnit.
                UnityEngine.Object.DestroyImmediate(unitObj.GetComponent<Unit>());
                ComUnit comUnit = unitObj.AddComponent<ComUnit>();
                if (PlayerManager.GetInst().IS_SINGLE_PLAY)
                {
                    // For IS_SINGLE_PLAY rounds, opponents in the first 5 games get difficulty 1 and
                    // in games 5 to 9 get difficulty 2; from game 10 no level is set here.
                    if (PlayerManager.GetInst().GetTotalGameCount() < 5)
                    {
                        comUnit.SetDifficultLevel(1);
                    }
                    else if (PlayerManager.GetInst().GetTotalGameCount() < 10)
                    {
                        comUnit.SetDifficultLevel(2);
                    }
                }
            }

            Unit unit = unitObj.GetComponent<Unit>();
            unit.sceneMaker = this;
            unit.user = user;
            // Every unit, AI included, is handed the same on-screen joystick.
            unit.joystick = GameObject.Find("/GUI Camera/Joystick").GetComponent<CNJoystick>();

            // Unit 스크립트 내부에서 MapManager.GetInst().tileMap 을 사용
            // 해서 시작시 설정 필요
            unit.tileMap = MapManager.GetInst().tileMap;

            unit.listHpBar = gameUIHPBars[i];
            unit.listNameLabel = gameUIIDNames[i];
            dicIDUnit[user.m_srl] = unitObj;

            // 유닛밑에 그림자 설정
            GameObject shadowObj = UnityEngine.Object.Instantiate(EffectManager.GetInst().GetEffectObj("shadow")) as GameObject;
            shadowObj.transform.parent = unit.transform;
            unit.subIcon = shadowObj.GetComponent<tk2dSprite>();

            user.unit = unit;
            // The start position is applied both to the transform and through SetPosition, with
            // the same x, y and the prefab's z.
            Vector2 pos = MapManager.GetInst().GetStartPos(user.index);
            unitObj.transform.localPosition = new Vector3(pos.x, pos.y, unitObj.transform.localPosition.z);
            unit.SetPosition(new Vector3(pos.x, pos.y, unitObj.transform.localPosition.z));

            // Only the local user's unit becomes myUnit; the camera follows it and jumps straight
            // to its x and y, keeping its own z.
            if (user == UserManager.GetInst().myUser)
            {
                myUnit = unitObj.GetComponent<Unit>();
                var followCam = GameObject.Find("/tk2dCamera").GetComponent<tk2dTileMapDemoFollowCam>();
                followCam.focusPoint = unitObj.transform;

                Vector3 position = followCam.transform.localPosition;
                position.x = unit.transform.localPosition.x;
                position.y = unit.transform.localPosition.y;
                followCam.transform.localPosition = position;

                // The local player's flag icon, id text and hp bar are drawn on higher sorting
                // orders so they stay above other units.
                myUnit.flagIcon.SortingOrder = 6;
                myUnit.nameLabel.SortingOrder = 10;
                for (int j = 0; j < myUnit.nameLabel.transform.childCount; ++j)
                {
                    var child = myUnit.nameLabel.transform.GetChild(j).GetComponent<tk2dTextMesh>();
                    child.SortingOrder = 9;
                }

                unitObj.transform.FindChild("hpBar").GetComponent<tk2dSprite>().SortingOrder = 6;
                myUnit.miniHpBar.clippedSpriteBar.SortingOrder = 6;
            }

            units.Add(unitObj);
        }

        // Tutorial gets the scene and myUnit only after every unit exists.
        if (Tutorial.GetInst().IsEnable())
        {
            Tutorial.GetInst().OpenGameScene(this, myUnit);
        }

        // In the tutorial and IS_SINGLE_PLAY cases there may be no server tick to start things, so
        // the first moving data is sent here instead of in MsgProcess.
        if (PlayerManager.GetInst().IS_SINGLE_PLAY || Tutorial.GetInst().IsEnable())
        {
            bMovingDataSent = true;
            myUnit.SendMovingData();
            MatchServer.GetInst().gameStartTime = Time.realtimeSinceStartup;
        }
    }

    /// <summary>
    /// Entries in json are named by user m_srl; every timed call here uses a fixed 0.1, so game
    /// time advances per packet, not per frame.
    /// </summary>
    public void MsgProcess(JsonObjectCollection json)
    {
        // The first packet sends the local unit's first moving data and stamps gameStartTime,
        // unless Start already did so.
        if (bMovingDataSent == false)
        {
            bMovingDataSent = true;
            myUnit.SendMovingData();
            MatchServer.GetInst().gameStartTime = Time.realtimeSinceStartup;
        }

        foreach (JsonObject jo in json)
        {
            var obj = (JsonObjectCollection)jo;
            var jsonShare = (JsonObjectCollection)obj["share"];
            var id = obj.Name;
            // Every id in the packet must be a key in dicIDUnit, which holds the m_srl of each
            // user spawned in Start; any other id makes the indexer throw.
            GameObject unitObj = dicIDUnit[id];
            Unit unit = unitObj.GetComponent<Unit>();
            // ddt is read as an int power value; every field goes through ToString and a parse, so
            // each must be text that the int, bool or float parser accepts.
            int power = int.Parse(obj["ddt"].GetValue().ToString());

            var isSkill1 = bool.Parse(jsonShare["skill1"].GetValue().ToString());
            var isSkill2 = bool.Parse(jsonShare["skill2"].GetValue().ToString());
            var isItemUse = bool.Parse(jsonShare["itemUse"].GetValue().ToString());
            // pos and dir are two-element arrays read as x then y; the vectors handed to
            // RecvNetPos have z 0.
            var jaPos = (JsonArrayCollection)jsonShare["pos"];
            float px, py;
            px = float.Parse(jaPos[0].GetValue().ToString());
            py = float.Parse(jaPos[1].GetValue().ToString());
            var jaDir = (JsonArrayCollection)jsonShare["dir"];
            float dx, dy;
            dx = float.Parse(jaDir[0].GetValue().ToString());
            dy = float.Parse(jaDir[1].GetValue().ToString());

            unit.RecvNetPos(new Vector3(px, py), new Vector3(dx, dy), isSkill1, isSkill2, isItemUse, power);
        }

        // Only AI users whose unit is not dead are advanced; the cast holds because Start gave
        // every AI unit a ComUnit.
        for (int i = 0; i < UserManager.GetInst().GetUserCount(); ++i)
        {
            var user = UserManager.GetInst().GetUser(i);
            if (user.isAI)
            {
                if (!user.unit.isDead)
                {
                    ((ComUnit)user.unit).AIRecvNetPos(0.1f);
                }
            }
        }

        // All units finish UpdateBuffs before any runs UpdateAllBuffEvent, so buff events see
        // every unit's buffs already updated for this tick.
        for (int i = 0; i < UserManager.GetInst().GetUserCount(); ++i)
        {
            Unit unit = UserManager.GetInst().GetUser(i).unit;
            if (unit != null)
            {
                unit.UpdateBuffs(0.1f);
            }
        }

        for (int i = 0; i < UserManager.GetInst().GetUserCount(); ++i)
        {
            Unit unit = UserManager.GetInst().GetUser(i).unit;
            if (unit != null)
            {
                unit.UpdateAllBuffEvent(0.1f);
            }
        }

        // scoreUp is cleared before ChangeTagger, so each raised flag passes the tag on once.
        for (int i = 0; i < UserManager.GetInst().GetUserCount(); ++i)
        {
            var user = UserManager.GetInst().GetUser(i);
            var unit = user.unit;
            if (unit.scoreUp)
            {
                unit.scoreUp = false;
                // A tagger that went out and then scored passes the tag on with defence skipped
                // and tagReason 3 (see ChangeTagger).
                if (unit.isDead && unit.IsTagger())
                {
                    bSkipTagDefence = true;
                }
                else
                {
                    bSkipTagDefence = false;
                }

                ChangeTagger(unit, true);
            }
        }

        // A unit reported as left is forced to zero hp and marked exited, and CheckHP and an idle
        // animation update run at once.
        Unit outedUnit = UserManager.GetInst().GetOutedUnit();
        if (outedUnit != null)
        {
            // 하트 : 0  (퇴장)
            outedUnit.OffsetHp(-999999);
            outedUnit.isExited = true;
            outedUnit.CheckHP();
            outedUnit.AnimationUpdate(Vector3.zero);

            if (outedUnit.scoreUp)
            {
                outedUnit.scoreUp = false;
                bSkipTagDefence = true;
                ChangeTagger(outedUnit, true);
            }

            // cnt counts every non-AI user in UserManager, alive or not; a match with one human
            // and three AI gives 1 and ends the scene here.
            int cnt = 0;
            for (int i = 0; i < UserManager.GetInst().GetUserCount(); ++i)
            {
                var user = UserManager.GetInst().GetUser(i);
                if (user.isAI)
                {
                    continue;
                }

                ++cnt;
            }

            if (cnt == 1)
            {
                bsceneOver = true;
            }
        }

        // TaggerCheck runs every tick on whichever unit MapManager holds as tagger, found through
        // dicIDUnit.
        User taggerUser = MapManager.GetInst().tagger;
        if (taggerUser != null)
        {
            GameObject obj = dicIDUnit[taggerUser.m_srl];
            obj.GetComponent<Unit>().TaggerCheck();
        }

        // The countdown and notice timers advance on the same 0.1 step, after all unit updates.
        TimeStamp(0.1f);
        // Runs only once per scene: the flags are reset and IS_SINGLE_PLAY set to true before
        // re-entering, so the recursive call with the same json cannot take this branch again.
        if (bsceneOver == true && PlayerManager.GetInst().IS_SINGLE_PLAY == false)
        {
            bsceneOver = false;
            PlayerManager.GetInst().IS_SINGLE_PLAY = true;
            // Replays the whole tick for the same json now that IS_SINGLE_PLAY is true, which also
            // lets Update start driving the tutorial step logic.
            this.MsgProcess(json);
        }
    }

    /// <summary>
    /// Counts ready calls; at 4, or 2 in the tutorial, it opens the Update gate and sends standby.
    /// Because the check is &gt;=, every later call sends standby again.
    /// </summary>
    public void UnitReadyed(Unit unit)
    {
        int readyCnt = 4;
        if (Tutorial.GetInst().IsEnable())
        {
            readyCnt = 2;
        }

        ++this.unitReadyCnt;
        if (this.unitReadyCnt >= readyCnt)
        {
            this.bmatchingPacketUnitConnected = true;
            MatchServer.GetInst().Send("{\"api\":\"standby\"}");
        }
    }

    /// <summary>
    /// Steps the countdown each time at least 1.0 of tick time has built up. From sec 3 the steps
    /// give game_count2, game_count1, then game_countgo with a sound; at -1 the sprite is
    /// destroyed, a first tagger is drawn and queued explanations start. After that this branch
    /// never runs again, since sec stays at -1.
    /// </summary>
    private void TimeStamp(float deltaTime)
    {
        countDownCd += deltaTime;
        if (countDownCd >= 1.0f && sec >= 0)
        {
            countDownCd = 0f;
            --sec;
            if (sec > 0)
            {
                countDown.spriteName = "game_count" + sec.ToString();
            }
            else if (sec == 0)
            {
                countDown.spriteName = "game_countgo";
                SoundManager.GetSingleton().PlayShot("snd_gogogo");
            }
            else
            {
                Destroy(countDown.gameObject);

                RandomPickTagger();
                // One AddEquipExplain(null) per board lets each board take a queued item, since
                // each call plays at most one.
                for (int i = 0; i < (this.boardEquipExplain.Length); ++i)
                {
                    AddEquipExplain(null);
                }
            }

            countDown.MakePixelPerfect();
        }

        // Hides the notice text when deltaCd runs out; the box itself slides away on its own
        // iTween delay.
        if (deltaCd > 0.0f)
        {
            deltaCd -= deltaTime;
            if (deltaCd <= 0.0f)
            {
                deltaCd = 0.0f;
                boardNotice_lb.enabled = false;
                commentCallerName.enabled = false;
            }
        }
    }

    /// <summary>
    /// Walks every tile prefab of the tile map and advances the objects on the Object layer whose
    /// names contain sp or Box, through the ObjBase cached by ObjManager.
    /// </summary>
    public void MapObjectTimeStamp(float deltaTime)
    {
        int tileX;
        int tileY;
        int layer;
        GameObject tileObj;
        tk2dTileMap tilemap = MapManager.GetInst().tileMap;
        for (int i = 0; i < tilemap.GetTilePrefabsListCount(); ++i)
        {
            tilemap.GetTilePrefabsListItem(i, out tileX, out tileY, out layer, out tileObj);
            if (layer ==(int)BlockType.Object && tileObj != null)
            {
                if (tileObj.name.Contains("sp") || tileObj.name.Contains("Box"))
                {
                    ObjBase objBase = ObjManager.GetInst().GetObjCache(tileObj).objBase;
                    objBase.TimeStamp(deltaTime);
                }
            }
        }
    }

    /// <summary>
    /// Rewinds the scale tween on the first child of equipExplainBox, waits for the end of the
    /// frame, then enables it and plays it forward; it must run as a coroutine.
    /// </summary>
    public IEnumerator PlayItemEatAni()
    {
        this.equipExplainBox.transform.GetChild(0).GetComponent<TweenScale>().ResetToBeginning();
        yield return new WaitForEndOfFrame();
        this.equipExplainBox.transform.GetChild(0).GetComponent<TweenScale>()
            .enabled = true;
        this.equipExplainBox.transform.GetChild(0).GetComponent<TweenScale>().PlayForward();
    }

    /// <summary>
    /// Draws indices with Chemi.Random.Range(0, units.Count - 1) until one lands on a unit that is
    /// not dead, then makes it tagger with tagReason 0.
    /// </summary>
    private void RandomPickTagger()
    {
        while (true)
        {
            int idx = Chemi.Random.Range(0, units.Count - 1);
            var controlUnit = units[idx].GetComponent<Unit>();
            if (!controlUnit.isDead)
            {
                controlUnit.tagReason = 0;
                controlUnit.TagMe();
                break;
            }
        }
    }

    /// <summary>
    /// Picks a new tagger at random among units that are not out. fromScoreUpdate excludes
    /// target_unit itself. The skill check and the DefenceChange ready item can cancel the change,
    /// but only when bSkipTagDefence is false.
    /// </summary>
    public void ChangeTagger(Unit target_unit, bool fromScoreUpdate)
    {
        // Reads the current tagger from MapManager, so the tagger must already be set; MsgProcess
        // also reads it to run TaggerCheck each tick.
        Unit oldTaggerUnit = MapManager.GetInst().tagger.unit;

        // aliveCount counts the units that are not dead; with one or none the loop below is
        // skipped and the tag stays where it is.
        int aliveCount = 0;
        foreach (var unitObj in target_unit.sceneMaker.units)
        {
            var unit = unitObj.GetComponent<Unit>();
            if (unit == null)
            {
                continue;
            }

            if (unit.isDead == true)
            {
                continue;
            }

            ++aliveCount;
        }

        // Each pass draws any index, dead units and the current tagger included, and the checks
        // below reject draws until one is accepted.
        while (aliveCount > 1)
        {
            int randomIdx = Chemi.Random.Range(0, target_unit.sceneMaker.units.Count);
            GameObject newTaggerObj = target_unit.sceneMaker.units[randomIdx];
            if (fromScoreUpdate && newTaggerObj == target_unit.gameObject)
            {
                continue;
            }

            // The last clause is false whenever the first holds, so this skips the old tagger
            // except with fromScoreUpdate and exactly two alive. E.g. two alive, A tagger, B
            // scored: B is excluded above, so A is the only pick and is chosen again.
            if (newTaggerObj == oldTaggerUnit.gameObject && (!fromScoreUpdate || aliveCount != 2 || newTaggerObj != oldTaggerUnit.gameObject))
            {
                continue;
            }

            Unit newTaggerUnit = newTaggerObj.GetComponent<Unit>();
            if (!newTaggerUnit.isDead)
            {
                // checkDefence stays false when bSkipTagDefence is true, so the change then always
                // goes through.
                bool checkDefence = false;
                if (!this.bSkipTagDefence)
                {
                    // A positive ChangeTaggerInvalidity skill value of the drawn unit against
                    // target_unit blocks the change.
                    float skillValue = newTaggerUnit.user.GetSkillValuePer(
                        Skill.SkillType.ChangeTaggerInvalidity, 0, target_unit);
                    if (skillValue > 0.0f)
                    {
                        checkDefence = true;
                    }

                    // ReadyItemActive is called whether or not the skill check already set
                    // checkDefence.
                    var defenceItemUsed = newTaggerUnit.user.ReadyItemActive(ReadyItem.ItemType.DefenceChange);
                    if (defenceItemUsed)
                    {
                        checkDefence = true;
                    }

                    // tagReason 2 marks a normal tag change. Type 3, for a tagger that went out,
                    // is only set when the defence checks are skipped; type 0 is used by
                    // RandomPickTagger.
                    newTaggerUnit.tagReason = 2;
                }
                else if (target_unit.isDead && target_unit.IsTagger())
                {
                    newTaggerUnit.tagReason = 3;
                }

                // When a defence holds, the loop still breaks: no other unit is tried and the tag
                // stays with the old tagger.
                if (!checkDefence)
                {
                    // The swap itself is done by target_unit's own ChangeTagger, given the old and
                    // new units.
                    target_unit.ChangeTagger(oldTaggerUnit, newTaggerUnit);
                }

                break;
            }
            else
            {
                continue;
            }
        }
    }

    public void TaggerChanged(Unit unit)
    {
    }

    /// <summary>
    /// Fills the result panel after delay seconds; GameOver passes the rank as rankBonusIndex, the
    /// win-streak bonus as dayBonus and the score as rpBonus.
    /// </summary>
    public IEnumerator ShowGameOverUI(
        float delay,
        bool bWin,
        int rankBonusIndex,
        int rest_hp, // 체력점수
        int acquireGoldBase,
        int killCount,
        int dayBonus,
        int rpBonus)
    {
        yield return new WaitForSeconds(delay);

        resultObjects.gameObject.SetActive(true);

        resultObjects.transform.FindChild("loading").gameObject.SetActive(false);
        // The GUI camera sits at depth 1.5 for the result panel here and in ScoreBtn, and at 3
        // when ResultOkBtn shows the continue panel.
        GameObject.Find("/GUI Camera")
            .GetComponent<Camera>().depth = 1.5f;

        UILabel winCnt = resultObjects.transform.FindChild("resultBg").FindChild("winCnt").GetComponent<UILabel>();
        // A win styles the count label gold and shows RepeatCount; a loss styles it white and grey
        // and shows revivalCnt + 1.
        if (bWin)
        {
            winCnt.gradientTop = new Color(1.0f, 1.0f, 1.0f);
            winCnt.effectColor = new Color(245f / 255f, 190f / 255f, 70f / 255f);
            winCnt.color = new Color(251f / 255f, 1.0f, 0.0f);
            winCnt.gradientBottom = new Color(85f / 255f, 45f / 255f, 0.0f);
            winCnt.text = LanguageManager.GetInst().GetText("SURVIVALCOUNT_WIN",
                PlayerManager.GetInst().RepeatCount.ToString());
        }
        else
        {
            winCnt.gradientTop = new Color(1.0f, 1.0f, 1.0f);
            winCnt.effectColor = new Color(1.0f, 1.0f, 1.0f);
            winCnt.color = new Color(1.0f, 1.0f, 1.0f);
            winCnt.gradientBottom = new Color(38f / 255f, 38f / 255f, 38f / 255f);
            winCnt.text = LanguageManager.GetInst()
                .GetText("SURVIVALCOUNT_LOSE",
                    (PlayerManager.GetInst().revivalCnt + 1).ToString());
        }

        // The medal sprite is lobby_medal plus the rank, e.g. rank 2 gives lobby_medal2.
        resultObjects.transform.FindChild("resultBg").FindChild("rankImg").GetComponent<UISprite>().spriteName =
            "lobby_medal" + rankBonusIndex;
        var characterSprite =
            resultObjects.transform.FindChild("resultBg").FindChild("charImg").GetComponent<UISprite>();
        if (bWin)
        {
            var particleObj = resultObjects.transform.FindChild("resultBg").FindChild("eft_Win").gameObject;
            particleObj.SetActive(true);
            particleObj.GetComponent<ParticleSystem>().Play();
            characterSprite.spriteName = "char_" + myUnit.user.charOwn.GetChar().GetName() + "_thumnail";
        }
        else
        {
            characterSprite.spriteName = "result_lose_thumbnail";
        }

        characterSprite.MakePixelPerfect();
        var resultTitleSpr = resultObjects.transform.FindChild("resultBg").FindChild("resultSpr");
        resultTitleSpr.GetComponent<UISprite>().spriteName = bWin ? "result_win" : "result_lose";
        resultTitleSpr.GetComponent<UISprite>().MakePixelPerfect();

        var dataGridRoot = resultObjects.transform.FindChild("resultBg").FindChild("DataGrid");
        dataGridRoot.FindChild("rank").FindChild("number").GetComponent<UILabel>().text =
            ExpTable.GetInst().GetRankRankPoint(rankBonusIndex).ToString();
        dataGridRoot.FindChild("hpPoint").FindChild("number").GetComponent<UILabel>().text = rest_hp.ToString();
        dataGridRoot.FindChild("spCount").FindChild("number").GetComponent<UILabel>().text =
            acquireGoldBase.ToString();

        // Kills are shown times 100, so 3 kills display 300.
        dataGridRoot.FindChild("killCount").FindChild("number").GetComponent<UILabel>().text =
            (killCount * 100).ToString();
        dataGridRoot.FindChild("dayBonus").FindChild("number").GetComponent<UILabel>().text = dayBonus.ToString();
        resultObjects.transform.FindChild("resultBg").FindChild("Facebook")
            .gameObject.SetActive(bWin && !Tutorial.GetInst().IsEnable());

        UILabel getRpLb = resultObjects.transform.FindChild("resultBg").FindChild("GetRp").FindChild("getRP")
            .GetComponent<UILabel>();
        getRpLb.text = rpBonus.ToString();
        var totalRpLb = resultObjects.transform.FindChild("resultBg").FindChild("TotalRP").FindChild("totalRP")
            .GetComponent<UILabel>();
        // A new best gives the gained label the total label's colours and is stored before the
        // total is filled; e.g. best 500 and rpBonus 620 store 620, shown in both labels.
        if (rpBonus > PlayerManager.GetInst().GetBestScore())
        {
            getRpLb.color = totalRpLb.color;
            getRpLb.gradientBottom = totalRpLb.gradientBottom;
            PlayerManager.GetInst().SetBestScore(rpBonus);
        }

        totalRpLb.text = PlayerManager.GetInst().GetBestScore().ToString();
        // Best score and RepeatCount go to two leaderboards only when GPGS is authenticated; the
        // callbacks only print the outcome.
        if (PlayerManager.GetInst().IS_GPGS_AUTHENTICATED)
        {
            long score = PlayerManager.GetInst().GetBestScore();
            string leaderBoardID = "LEADERBOARD_ID_BEST_SCORE";
            Social.ReportScore(score, leaderBoardID,
                (bool a) =>
                {
                    MonoBehaviour.print("LeaderBoard1 : " + a);
                });
        }

        if (PlayerManager.GetInst().IS_GPGS_AUTHENTICATED)
        {
            Social.ReportScore(PlayerManager.GetInst().RepeatCount, "LEADERBOARD_ID_SURVIVAL_COUNT",
                (bool a) =>
                {
                    MonoBehaviour.print("LeaderBoard2 : " + a);
                });
        }

        // Quest checks, spCount and lastGameRank are set after the panel is filled, then the
        // observer button is updated.
        QuestTable.GetInst().QuestCheckWinRepeatCnt(PlayerManager.GetInst().RepeatCount);
        QuestTable.GetInst().QuestCheckBestScore(PlayerManager.GetInst().GetBestScore());
        QuestTable.GetInst().QuestCheckTotalScore(PlayerManager.GetInst().GetTotalScore());
        PlayerManager.GetInst().spCount = acquireGoldBase;
        PlayerManager.GetInst().lastGameRank = rankBonusIndex;
        RefreshResultOkBtn();
    }

    /// <summary>
    /// observerBtn is shown only when not in observer mode.
    /// </summary>
    private void RefreshResultOkBtn()
    {
        var targetTransform = resultObjects.transform.FindChild("resultBg").FindChild("observerBtn");
        if (isObserverMode == true)
        {
            targetTransform.gameObject.SetActive(false);
        }
        else
        {
            targetTransform.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Handles one unit going out: counts the units still alive, enters observer mode when one is
    /// left, ranks the unit and settles the local player's result. The rank is aliveCount + 1, so
    /// with the unit already dead and two others alive it gets rank 3.
    /// </summary>
    public void GameOver(Unit unit)
    {
        int aliveCount = 0;
        Unit unitWon = null;
        int userCnt = 0;
        foreach (GameObject unitObj in units)
        {
            Unit u = unitObj.GetComponent<Unit>();

            if (u == null)
            {
                continue;
            }

            if (u.isDead == true)
            {
                continue;
            }

            ++aliveCount;
            // unitWon ends as the last alive unit in list order; it is the winner only when
            // aliveCount is 1.
            unitWon = u;
            // userCnt counts living units without a ComUnit, that is, humans still in play.
            if (unitObj.GetComponent<ComUnit>() == null)
            {
                ++userCnt;
            }
        }

        // An exited unit is taken off the human count, so the last human leaving brings userCnt to
        // 0.
        if (unit.isExited)
        {
            --userCnt;
        }

        if (aliveCount == 1)
        {
            isObserverMode = true;
        }

        unit.user.rank = aliveCount + 1;
        if (isObserverMode == true)
        {
            unitWon.user.rank = 1;
            if (continueEndPanel.activeSelf)
            {
                ScoreBtn();
            }
            else
            {
                this.RefreshResultOkBtn();
            }
        }

        int rewardGold, score, winStreakBonus;
        // Loss path for the local unit: results go to MatchServer outside the tutorial, and the
        // result panel opens after 3 seconds.
        if (myUnit == unit)
        {
            unit.user.GameEndSetReward(unit.user.rank, out rewardGold, out score, out winStreakBonus);
            this.SetTentColor(Color.black);
            if (Tutorial.GetInst().IsEnable() == false)
            {
                MatchServer.GetInst().SendResultInfo(myUnit.user.rank, (int)myUnit.GetHp(), myUnit.user.playTime,
                    myUnit.GetAcquireSp(), myUnit.killCount);
            }

            SoundManager.GetSingleton().PlayShot("snd_lose");

            if (Tutorial.GetInst().IsEnable() == false)
            {
                StartCoroutine(this.ShowGameOverUI(3.0f, false, myUnit.user.rank, (int)myUnit.GetHp(),
                    myUnit.GetAcquireSp(), myUnit.killCount, winStreakBonus, score));
            }
        }
        else if (myUnit.isDead == false && aliveCount == 1)
        {
            // Win path: the local unit is alive and the only one left; in the tutorial
            // Tutorial.GameResult takes the place of the result panel.
            myUnit.user.GameEndSetReward(myUnit.user.rank, out rewardGold, out score, out winStreakBonus);
            this.SetTentColor(Color.black);
            if (Tutorial.GetInst().IsEnable() == false)
            {
                MatchServer.GetInst().SendResultInfo(myUnit.user.rank, (int)myUnit.GetHp(), myUnit.user.playTime,
                    myUnit.GetAcquireSp(), myUnit.killCount);
            }

            SoundManager.GetSingleton().PlayShot("snd_win");

            if (Tutorial.GetInst().IsEnable() == false)
            {
                StartCoroutine(this.ShowGameOverUI(3.0f, true, myUnit.user.rank, (int)myUnit.GetHp(),
                    myUnit.GetAcquireSp(), myUnit.killCount, winStreakBonus, score));
            }
            else
            {
                Tutorial.GetInst().GameResult();
            }
        }

        if (isObserverMode == true)
        {
            unitWon.Win();
            unitWon.AnimationUpdate(Vector3.zero);
        }

        // With no humans left, the scene ends at the end of the next MsgProcess.
        if (userCnt <= 0)
        {
            bsceneOver = true;
        }

        // A tagger going out while others remain raises scoreUp, so the next MsgProcess passes the
        // tag on with defence skipped and tagReason 3, since the unit is dead and still tagger.
        if (unit.IsTagger() && aliveCount > 1)
        {
            unit.scoreUp = true;
        }
    }

    /// <summary>
    /// Swaps the continue panel for the result panel.
    /// </summary>
    public void ScoreBtn()
    {
        this.RefreshResultOkBtn();
        continueEndPanel.SetActive(false);

        resultObjects.gameObject.SetActive(true);
        GameObject.Find("/GUI Camera")
            .GetComponent<Camera>().depth = 1.5f;
    }

    public void ExitBtn()
    {
        this.ExitRoom();
    }

    /// <summary>
    /// In observer mode OK leaves the room; otherwise it hides the results and shows the continue
    /// panel above them.
    /// </summary>
    public void ResultOkBtn()
    {
        if (isObserverMode)
        {
            this.ExitRoom();
        }
        else
        {
            resultObjects.gameObject.SetActive(false);
            continueEndPanel.SetActive(true);
            GameObject.Find("/GUI Camera").GetComponent<Camera>().depth = 3f;
        }
    }

    /// <summary>
    /// Queues a non-null item, while null only triggers a run. Nothing plays before sec reaches -1;
    /// items queued earlier wait for TimeStamp's calls then. E.g. 3 boards and 5 queued items: at
    /// most 3 start and 2 wait for a later call.
    /// </summary>
    public void AddEquipExplain(object obj)
    {
        if (obj != null)
        {
            queEquipExplain.Add(obj);
        }

        if (sec == -1)
        {
            RunEquipExplainQueue();
        }
    }

    /// <summary>
    /// Plays the front item on the first board whose m_bComplete is set and removes it; with no
    /// free board the item stays queued. An item that is neither EquipmentOwn nor ReadyItem is
    /// removed without playing.
    /// </summary>
    public void RunEquipExplainQueue()
    {
        if (queEquipExplain.Count <= 0)
        {
            return;
        }

        var equip = queEquipExplain[0] as EquipmentOwn;
        var readyItem = queEquipExplain[0] as ReadyItem;

        foreach (GameObject go in
            boardEquipExplain)
        {
            var script = go.GetComponent<game_equipExplain>();
            if (script.m_bComplete)
            {
                if (equip != null)
                {
                    script.Play(equip);
                }
                else if (readyItem != null)
                {
                    script.Play(readyItem);
                }

                queEquipExplain.RemoveAt(0);
                break;
            }
        }
    }

    /// <summary>
    /// Shows the loading view and hides the results; outside the tutorial the reward request
    /// decides where to go next.
    /// </summary>
    private void ExitRoom()
    {
        resultObjects.transform.FindChild("loading").gameObject.SetActive(true);
        resultObjects.transform.FindChild("resultBg").gameObject.SetActive(false);
        if (Tutorial.GetInst().IsEnable() == false)
        {
            StartCoroutine(RequestWebReward());
        }
        else
        {
            Tutorial.GetInst().Clear();
        }
    }

    /// <summary>
    /// Posts the match result srl to room/reward; ParseRewardData runs on the response text before
    /// the error check.
    /// </summary>
    private IEnumerator RequestWebReward()
    {
        JsonObjectCollection json = new JsonObjectCollection();
        json.Add(new JsonStringValue("srl", MatchServer.GetInst().m_matchResultSrl));
        string api = "room/reward";
        WWW www = WServer.GetInst().RequestT(api, json.ToString());
        yield return www;

        MonoBehaviour.print(www.text);
        var bSucceed = PlayerManager.GetInst().ParseRewardData(www.text);
        // On a network error or a failed parse, bDisconnected is set so the OK panel's button
        // leads to the lobby.
        if (www.error != null)
        {
            resultObjects.gameObject.SetActive(false);
            bDisconnected = true;
            OpenOkPanel(www.error);
            PlayerManager.GetInst().WebRequestNetError(www, api);
        }
        else if (bSucceed)
        {
            // 게임종료
            PlayerManager.GetInst().lastGameRank = myUnit.user.rank;
            MatchServer.GetInst().GoToLobby();

            var eventName = "EndGame";
            // "S" after a single play start and "M" otherwise sets the event name, e.g. "EndGameS".
            var playModePostfix = PlayerManager.GetInst().lastIsSinglePlay ? "S" : "M";
            string successEvent = eventName + playModePostfix;
            Dictionary<string, System.Object> eventData = new Dictionary<string, System.Object>();
            eventData.Add("userCnt", PlayerManager.GetInst().lastMatchUserCount);
            eventData.Add("rank", PlayerManager.GetInst().lastGameRank);
            eventData.Add("survivalCnt", PlayerManager.GetInst().RepeatCount);
            eventData.Add("rewardGold", PlayerManager.GetInst().GetGoldAdder());
            eventData.Add("spCount", PlayerManager.GetInst().spCount);
            eventData.Add("charId", "charId:" + PlayerManager.GetInst().GetCurCharacter().GetChar().GetId());
            eventData.Add("nation", PlayerManager.GetInst().countryCode);
            UnityAnalytics.CustomEvent(successEvent, eventData);
        }
        else
        {
            MonoBehaviour.print("RewardFail");
            resultObjects.gameObject.SetActive(false);
            bDisconnected = true;
            OpenOkPanel("보상요청이 실패했습니다.");
            PlayerManager.GetInst().WebRequestError(www, api);
        }
    }

    /// <summary>
    /// Shares straight away when logged in; otherwise it asks for publish_actions and LoginCallback
    /// shares on success.
    /// </summary>
    public void CallFBLoginForPublish()
    {
        if (FB.IsLoggedIn)
        {
            Share();
            return;
        }

        FB.Login("publish_actions", LoginCallback);
    }

    private void Share()
    {
        // The best-score variant is used when RepeatCount equals BestRepeatCount; it picks the
        // _BEST title key and the other picture.
        var bBestScoreMsg = PlayerManager.GetInst().RepeatCount == PlayerManager.GetInst().BestRepeatCount;
        LanguageManager lm = LanguageManager.GetInst();
        string title = lm.GetText("FACEBOOK_SHARE_TITLE" + (bBestScoreMsg ? "_BEST" : string.Empty),
            PlayerManager.GetInst().RepeatCount.ToString());
        string body = LanguageManager.GetInst().GetText("FACEBOOK_SHARE_BODY");
        string caption = LanguageManager.GetInst().GetText("FACEBOOK_SHARE_CAPTION");
        string linkTo = LanguageManager.GetInst().GetMarketLink();
        string pictureUrl = "http://game-assets.example/sns/fb_survival.png";

        if (bBestScoreMsg)
        {
            pictureUrl = "http://game-assets.example/sns/fb_new_record.png";
        }

        FB.Feed(
            toId: "",
            link: linkTo,
            linkName: title,
            linkCaption: caption,
            linkDescription: body,
            picture: pictureUrl
        );

        var eventName = "Share-Facebook";
        Dictionary<string, System.Object> eventData = new Dictionary<string, System.Object>();
        // Analytics record 1 or 0 for whether the best-score variant was shared.
        eventData.Add("isBestScore", bBestScoreMsg ? 1 : 0);
        UnityAnalytics.CustomEvent(eventName, eventData);
    }

    /// <summary>
    /// Only a login with no error that leaves FB logged in goes on to share; errors and cancels are
    /// just printed.
    /// </summary>
    private void LoginCallback(FBResult result)
    {
        if (result.Error != null)
        {
            print("Error Response:\n" + result.Error);
        }
        else if (!FB.IsLoggedIn)
        {
            print("Login cancelled by Player");
        }
        else
        {
            print("Login was successful!");
            Share();
        }
    }

    /// <summary>
    /// Shows text for unit: stops a pending slide-out, hides the labels, puts the box at y 260 and
    /// bounces it to 220 over 0.5 seconds. A call during a running notice restarts it with the new
    /// text. iTween calls NoticeBoxArrived on this object by name when the move ends.
    /// </summary>
    public void NoticeText(Unit unit, string text)
    {
        iTween.StopByName(boardNotice, "TextBoxOut");
        deltaCd = 0f;
        boardText = text;
        boardNotice_lb.enabled = false;
        commentCallerName.enabled = false;
        commentCaller = unit;
        boardNotice.transform.localPosition = new Vector3(0f, 260f, 0f);
        iTween.MoveTo(boardNotice, iTween.Hash("name", "TextBoxIn", "position", new Vector3(0f, 220f, 0f), "islocal", true, "time", 0.5f,
            "easetype", iTween.EaseType.easeOutBounce, "oncomplete", "NoticeBoxArrived", "oncompletetarget",
            this.gameObject));
    }

    public void SetTentColor(Color color)
    {
        this.tentSprite.color = color;
    }

    /// <summary>
    /// Fills and shows the labels, starts the 2 tick-time hide timer and the scale tweens, then
    /// slides the box back to 260 after a 2 second delay, naming that move TextBoxOut so NoticeText
    /// can stop it.
    /// </summary>
    void NoticeBoxArrived()
    {
        boardNotice_lb.enabled = true;
        commentCallerName.enabled = true;
        boardNotice_lb.text = boardText;
        commentCallerName.ambigiousFont = LanguageManager.GetInst().GetNguiFontDataByUser(commentCaller.user);
        commentCallerName.text = commentCaller.user.id;

        deltaCd = 2;

        var s1 = boardNotice_lb.GetComponent<TweenScale>();
        s1.ResetToBeginning();
        s1.Play(true);
        var s2 = commentCallerName.GetComponent<TweenScale>();
        s2.ResetToBeginning();
        s2.Play(true);
        iTween.MoveTo(boardNotice, iTween.Hash("name", "TextBoxOut", "position", new Vector3(0f, 260f, 0f), "islocal", true, "time", 0.5f,
            "delay", 2f, "easetype", iTween.EaseType.easeOutBounce));
    }

    /// <summary>
    /// Prints Dangerous and returns each frame until bmatchingPacketUnitConnected is set. Tutorial
    /// steps run in the tutorial or IS_SINGLE_PLAY; MatchServer updates and disconnect checks run
    /// only outside the tutorial.
    /// </summary>
    private void Update()
    {
        if (bmatchingPacketUnitConnected == false)
        {
            print("Dangerous");
            return;
        }

        if (Tutorial.GetInst().IsEnable() || PlayerManager.GetInst().IS_SINGLE_PLAY)
        {
            Tutorial.GetInst().Update();
        }

        if (Tutorial.GetInst().IsEnable() == false)
        {
            MatchServer.GetInst().Update();
            // bDisconnected makes CheckDisconnected start only once.
            if (MatchServer.GetInst().m_isDisconnected && !bDisconnected)
            {
                bDisconnected = true;
                StartCoroutine(CheckDisconnected());
            }
        }
    }

    /// <summary>
    /// After one second it resets RepeatCount and shows the disconnect notice, whose OK then goes
    /// to the lobby.
    /// </summary>
    IEnumerator CheckDisconnected()
    {
        yield return new WaitForSeconds(1f);
        PlayerManager.GetInst().RepeatCount = 0;
        OpenOkPanel(LanguageManager.GetInst().GetText("DISCONNECTED"));
        yield break;
    }

    /// <summary>
    /// Shows the message panel with body; OnOkPanelOkBtn closes it or leaves for the lobby.
    /// </summary>
    public void OpenOkPanel(string body)
    {
        textPanelGameReady.SetActive(true);
        textPanelGameReady.transform.FindChild("Dialog").FindChild("body").GetComponent<UILabel>().text = body;
    }

    /// <summary>
    /// A dead (out) unit does nothing here. For a live unit the room is left when the app
    /// resumes, not when it pauses.
    /// </summary>
    void OnApplicationPause(bool bPause)
    {
        if (myUnit.isDead)
        {
            return;
        }

        if (bPause == true)
        {
            return;
        }

        MatchServer.GetInst().ExitRoom();
    }

    public void OnOkPanelOkBtn()
    {
        if (bDisconnected == true)
        {
            MatchServer.GetInst().GoToLobby();
        }
        else
        {
            textPanelGameReady.SetActive(false);
        }
    }

    private void SingleUpdateWithNetDeltaTime()
    {
    }

    void FixedUpdate()
    {
    }

    /// <summary>
    /// Forwards a touch to Tutorial's NextStepTouch.
    /// </summary>
    public void TuturialNextStepTouch()
    {
        Tutorial.GetInst().NextStepTouch();
    }
}
