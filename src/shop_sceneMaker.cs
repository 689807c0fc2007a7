/*
 * Runs a shop scene where the player spends gold on a random character draw from the server and
 * can then equip the drawn character. OnPickBtnClick locks the screen and starts
 * RequestWebShopBuy, which on success stores the result in pickCid, deducts gold locally, reports
 * analytics and quest progress, and starts PickEffectShow. That effect then calls RefreshResultBg
 * and unlocks the back and retry buttons. OnPickedOkClick sends pickCid to the mount request,
 * which returns to the previous scene on success. The BackBtn collider and shut_window serve as
 * the shared input lock throughout.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Net.Json;
using UnityEngine.SocialPlatforms;
using UnityEngine.Cloud.Analytics;
using System.Linq;
using Facebook;

public class shop_sceneMaker : MonoBehaviour {
    /// <summary>
    /// Shown while a request is pending so the scene underneath cannot be touched; every request
    /// path hides it again when the request ends.
    /// </summary>
    public GameObject shut_window;
    public GameObject yesno_window;
    public GameObject ok_window;
    public SmoothMoves.BoneAnimation effect;
    public GameObject effflash_layer_object;
    public GameObject effbg2;
    public GameObject nogo_btn;
    public GameObject yesgo_btn;
    public UILabel mGold;
    /// <summary>
    /// csvId of the last successful draw, or 0 before any. The error paths use it to decide whether
    /// the retry and close buttons come back.
    /// </summary>
    int pickCid = 0;

    void Start() {        
        // Records this scene on PlayerManager's scene-step stack, which pairs with the
        // PopSceneStep call in OnBack.
        PlayerManager.GetInst().PushSceneStep("Shop");

        RefreshScene();
    }
    
    void Update () {
        if(Input.GetKeyDown(KeyCode.Escape)) {
			// Escape follows the same lock as a tap, so it is ignored while a draw or its effect
			// has the back button disabled.
			if(GameObject.Find("BackBtn").GetComponent<BoxCollider>().enabled == true) {
	            OnBack();
			}
		}
    }
    
    //--------------------------------------------------------------------------
    public void OnBack() {
        // Disabled before the fade starts so a second tap or Escape during the 0.3 second fade
        // cannot trigger another load.
        GameObject.Find("BackBtn").GetComponent<BoxCollider>().enabled = false;
        
        AutoFade.LoadLevel(PlayerManager.GetInst().PopSceneStep(), 0.3f, 0.3f, Color.black);
    }
    
    public void OpenOkPanel(string msg) {
        ok_window.SetActive(true);
        ok_window.transform.FindChild("Dialog").FindChild("body").GetComponent<UILabel>().text = msg;
    }
    
    public void OnOkPanelOkBtn() {
        ok_window.SetActive(false);
    }
    
    public void OnPickedOkClick() {
        shut_window.SetActive(true);

        // Sends the last drawn character as the one to equip.
        StartCoroutine( RequestWebCharMount(pickCid) );
    }

    public void OnPickBtnClick() {
        // Clears the previous result and its buttons so a repeated draw starts from a bare screen.
        yesgo_btn.SetActive(false);
        nogo_btn.SetActive(false);
        effbg2.SetActive(false);
        effflash_layer_object.SetActive(false);
        shut_window.SetActive(true);

        BackBtnEnable(false);
        // キャラ뽑기 
        SoundManager.GetSingleton().PlayShot("snd_gacha");

        StartCoroutine( RequestWebShopBuy() );
    }
        
    //--------------------------------------------------------------------------
    void BackBtnEnable(bool enable) {
        GameObject.Find("BackBtn").GetComponent<BoxCollider>().enabled = enable;
    }
    
    /// <summary>
    /// Trace: 4.0s of animation, then a flash, 0.1s, rewind, 0.1s, hide, so the result appears
    /// after about 4.2s and the buttons after about 5.7s.
    /// </summary>
    IEnumerator PickEffectShow() {
        effect.gameObject.SetActive(true);
        effect.Play();
        yield return new WaitForSeconds(4.0f);
        effflash_layer_object.SetActive(true);
        effflash_layer_object.GetComponent<TweenAlpha>().ResetToBeginning();
        effflash_layer_object.GetComponent<TweenAlpha>().PlayForward();
        yield return new WaitForSeconds(0.1f);
        effect.Rewind();
        yield return new WaitForSeconds(0.1f);
        effect.gameObject.SetActive(false);

        RefreshResultBg(pickCid);
        yield return new WaitForSeconds(1.5f);
        BackBtnEnable(true);

        nogo_btn.SetActive(true);
        // 가격에 따라 이벤트 진행 
        int gold = ConstManager.GetInst().GetConstValue("CHARACTER_GACHA_GOLD");
        // The gold was already deducted by RequestWebShopBuy while this coroutine waited. For
        // example, with a cost of 300 and 250 gold left, only nogo_btn appears.
        if( PlayerManager.GetInst().GetGold() >= gold )
        {
            yesgo_btn.SetActive(true);
            // 위치 조정 
            var _vec = yesgo_btn.transform.localPosition;
            // Only y is changed, so the button keeps its x and z in the dialog.
            _vec.y = -90.0f;
            yesgo_btn.transform.localPosition = _vec;
        }
    }

    void RefreshResultBg(int cid) {
        effbg2.SetActive(true);
        // The layout is treated as three fixed children. A fourth child is the character added by
        // a previous result, and it is removed so that only one is shown.
        if(effbg2.transform.childCount == 4) {
            DestroyImmediate(effbg2.transform.GetChild(3).gameObject);
        }

        Character CharInfo = CharManager.GetInst().GetCharInfo(cid);

        effbg2.transform.FindChild("title").GetComponent<UILabel>().text = LanguageManager.GetInst().GetText("CHARNAME_" + CharInfo.GetId());
        effbg2.transform.FindChild("explain").GetComponent<UILabel>().text = LanguageManager.GetInst().GetText("CHARVOICE_" + CharInfo.GetId());

        // confirmcharacter
        CharacterOwn co = PlayerManager.GetInst().GetCharacterOwn(cid);
        // A count of 1 marks a character owned for the first time, which shows the new badge.
        if( co.count == 1 )
        {
            effbg2.transform.FindChild("newBadge").gameObject.SetActive(true);
        }
        else
        {
            effbg2.transform.FindChild("newBadge").gameObject.SetActive(false);
        }

        GameObject charObj = CharManager.GetInst().GetCharObj(CharInfo.GetName()) as GameObject;
        GameObject result_char = Instantiate(charObj.transform.FindChild(CharInfo.GetName()).gameObject) as GameObject;
        result_char.name = "charInfo";
        result_char.transform.parent = effbg2.transform;
        // Scaling by -1 on x mirrors the model, so the vector becomes (-120, 120, 120).
        result_char.transform.localScale = new Vector3(-1,1,1) * 120;
        result_char.transform.localPosition = new Vector3(0,-114, 0);
        result_char.GetComponent<SmoothMoves.BoneAnimation>().playAutomatically = false;
        result_char.GetComponent<SmoothMoves.BoneAnimation>().Play(CharInfo.GetName() + "_walk");
        
        SoundManager.GetSingleton().PlayShot("snd_gacha_result");

        return;
    }
    
    //--------------------------------------------------------------------------
    void RefreshScene() {
        mGold.text = PlayerManager.GetInst().GetGold().ToString();
    }
    
    //--------------------------------------------------------------------------
    IEnumerator RequestWebCharMount( int csvId ) {
        JsonObjectCollection jsonCol = new JsonObjectCollection();
        // The body carries a single field, csvId.
        jsonCol.Add(new JsonNumericValue("csvId", csvId));
        
        string func = "character/mount";
        WWW www = WServer.GetInst().RequestT(func, jsonCol.ToString());
        
        yield return www;
    
        // Network error: unlocks the screen, shows the raw error text, and hands the request to
        // WebRequestNetError.
        if(www.error != null) {
            shut_window.SetActive(false);
            
            OpenOkPanel(www.error);
                    
            PlayerManager.GetInst().WebRequestNetError(www, func);
        }
        else {
            // A false result from the parser means the server refused the mount, and the failure
            // dialog is shown.
            bool isSet = PlayerManager.GetInst().ParseCharMountData(www.text);
            if(isSet == true) {
                shut_window.SetActive(false);
                // The current character is set locally only after the server confirms, and then
                // the scene is left.
                PlayerManager.GetInst().SetCurCharacter(csvId);

                OnBack();
            }
            else {
                print("CharMountFail");
                
                shut_window.SetActive(false);
                
                OpenOkPanel("캐릭터 장착에 실패했습니다.");
            
                PlayerManager.GetInst().WebRequestError(www, func);
            }
        }
    }
    
    //--------------------------------------------------------------------------
    IEnumerator RequestWebShopBuy() {
        // No fields are added, so the draw request sends an empty collection.
        JsonObjectCollection jsonCol = new JsonObjectCollection();
        int csvId = 0;
        
        string func = "character/gacha";
        
        WWW www = WServer.GetInst().RequestT(func, jsonCol.ToString());

        yield return www;
    
        if(www.error != null) {
            BackBtnEnable(true);
            // A draw again from the last result gets its buttons back.
            yesgo_btn.SetActive(pickCid != 0);
            nogo_btn.SetActive(pickCid != 0);

            shut_window.SetActive(false);
            
            OpenOkPanel(www.error);
                    
            PlayerManager.GetInst().WebRequestNetError(www, func);
        }
        else {
            // The drawn character's csvId comes back through the out parameter.
            bool isSet = PlayerManager.GetInst().ParseShopBuyData(www.text, out csvId);
            if(isSet == true) {
                pickCid = csvId;

                shut_window.SetActive(false);

                // The coroutine runs only to its first yield here, so the gold deduction and
                // analytics below finish before the effect's 4 second wait ends.
                StartCoroutine( PickEffectShow() );

                // 골드 증감 
                PlayerManager.GetInst().OffsetGold( -ConstManager.GetInst().GetConstValue("CHARACTER_GACHA_GOLD") );

                // Custom Analytics 처리 
                string eventName = "PickCharacter";
                var eventData = new Dictionary<string, object>() {
                    { "gold", PlayerManager.GetInst().GetGold() },
                };
                UnityAnalytics.CustomEvent(eventName, eventData);

                // 퀘스트 진행도 갱신
                QuestTable.GetInst().QuestCheckCharCnt(PlayerManager.GetInst().GetCharacterList().Count);

                RefreshScene();
            }
            else {
                print("BuyFail");

                BackBtnEnable(true);
                yesgo_btn.SetActive(pickCid != 0);
                nogo_btn.SetActive(pickCid != 0);

                shut_window.SetActive(false);
                
                OpenOkPanel("상점 - 구매에 실패했습니다.");
            
                PlayerManager.GetInst().WebRequestError(www, func);
            }
        }
    }
    
    //--------------------------------------------------------------------------
    void OpenYesNoPanel(string noticeMsg, bool OkOnlyMode) {
        yesno_window.SetActive(true);
        
        yesno_window.transform.FindChild( "Dialog/buyBtn" ).gameObject.SetActive( !OkOnlyMode );
        yesno_window.transform.FindChild( "Dialog/closeBtn" ).gameObject.SetActive( !OkOnlyMode );
        yesno_window.transform.FindChild( "Dialog/okBtn" ).gameObject.SetActive( OkOnlyMode );

        yesno_window.transform.FindChild( "Dialog/noticeLabel" ).GetComponent<UILabel>().text = noticeMsg;
    }
    void OpenYesNoPanel(string noticeMsg){
        OpenYesNoPanel(noticeMsg, false);
    }
}
