/*
 * Runs the waiting room before a match: it shows the room token and the four player slots, relays
 * chat through the match server, and counts down to the start. Update pumps MatchServer every
 * frame, opens a disconnect notice when the connection drops outside single play, and drives the
 * countdown that Play begins. The room master's Play broadcasts a start message, RecvMsg on the
 * other clients calls Play for them, and when the master's countdown reaches zero RealStart picks
 * the map and sends the start message. OnBack leaves for the lobby scene but is refused once the
 * countdown has begun.
 */
using UnityEngine;
using System.Collections;
using System.Net.Json;

public class ready_sceneMaker : MonoBehaviour
{
    public UIGrid chatGrid;

    public UIGrid userList;
    public GameObject startBtn;
    public GameObject loadingPanel;
    public GameObject okPanel;

    int waitCount;
    public UILabel roomNumberLabel;

    /// <summary>
    /// Set by Play and cleared only when the master calls RealStart; while it is set, Update counts
    /// down and OnBack does nothing.
    /// </summary>
    bool gameStartBtnClicked=false;

    /// <summary>
    /// Set once a disconnect notice is scheduled and never cleared in this class, so the notice
    /// opens at most once per scene and its OK button then leaves the room.
    /// </summary>
    bool isConnectChecking=false;

    float deltaWaitTime;
    TouchScreenKeyboard chat;

    // Use this for initialization
    void Start()
    {
        roomNumberLabel.text = MatchServer.GetInst().m_userToken;
        RefreshUserList();
        ClearChat();        
    }

    #region chat

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // OnBack disables this collider, so a second Escape press cannot leave the room twice.
            if (GameObject.Find("BackBtn").GetComponent<BoxCollider>().enabled)
            {
                OnBack();
            }
        }


        //single->multi-> single...
        MatchServer.GetInst().Update();

        // The disconnect notice opens once the match server connection is lost, unless the game
        // is single play.
        if(MatchServer.GetInst().m_isDisconnected && !isConnectChecking)
        {
            if (!PlayerManager.GetInst().IS_SINGLE_PLAY)
            {
                isConnectChecking = true;
                StartCoroutine(CheckDisconnected());
            }
        }

        // The on-screen keyboard reports done once the player confirms; the reference is dropped
        // after sending so the same text goes out only once.
        if (chat != null && chat.done)
        {
            SendChat(chat.text);
            chat = null;
        }

        if (gameStartBtnClicked)
        {
            deltaWaitTime += Time.deltaTime;

            // Example with four players: Play sets 3, then the label reads 2, 1 and 0 one second
            // apart, and the master starts on the step that reaches 0. With fewer players the
            // count begins at 5. On other clients the count stays clamped at 0 and the label keeps
            // showing 0.
            if (deltaWaitTime > 1f)
            {
                deltaWaitTime = 0;
                waitCount--;
                waitCount = Mathf.Max(0, waitCount);

                if (UserManager.GetInst().GetUserCount() == 4)
                {
                    SetNoticeText( LanguageManager.GetInst().GetText("ROOM_STARTING", waitCount.ToString()));
                }
                else
                {
                    SetNoticeText(LanguageManager.GetInst().GetText("WAITINGPLAYERS", waitCount.ToString()));
                }


                if (waitCount == 0 && UserManager.GetInst().IsRoomMaster())
                {
                    RealStart();                    
                    gameStartBtnClicked = false;
                }
            }
        }
    }

    void SendChat(string text)
    {
        JsonObjectCollection jsonData = new JsonObjectCollection();
        // Chat goes out as {"api":"bc","ref":{"chat":text}}, the same envelope Play uses for the
        // start signal.
        jsonData.Add(new JsonStringValue("api", "bc"));
        JsonObjectCollection jsonDataCollection = new JsonObjectCollection("ref");
        jsonDataCollection.Add(new JsonStringValue("chat", text));

        jsonData.Add(jsonDataCollection);

        MatchServer.GetInst().Send(jsonData.ToString());

        // The sender adds its own line locally as soon as the message is sent.
        UpdateChat(UserManager.GetInst().myUser, text);
    }

    public void OpenChat()
    {
        chat = TouchScreenKeyboard.Open(string.Empty, TouchScreenKeyboardType.Default);
    }

    #endregion

    IEnumerator CheckDisconnected()
    {        
        yield return new WaitForSeconds(1f);
        OpenOkPanel(LanguageManager.GetInst().GetText("DISCONNECTED"));
    }

    public void OpenOkPanel(string text)
    {        
        okPanel.SetActive(true);
        okPanel.transform.FindChild("Dialog").FindChild("noticeLabel").GetComponent<UILabel>().text = text;
    }

    public void OnOkPanelOkBtn()
    {   
        // After a disconnect the OK button leaves the room; for any other notice it only closes
        // the panel.
        if (isConnectChecking)
        {            
            OnBack();
        }
        else
        {            
            okPanel.SetActive(false);
        }
    }

    public void OnBack()
    {
        if (!gameStartBtnClicked)
        {
            GameObject.Find("BackBtn").GetComponent<BoxCollider>().enabled = false;
            MatchServer.GetInst().ExitRoom();
            AutoFade.LoadLevel("SLobby", 0.3f, 0.3f, Color.black);
        }
    }

    void SetNoticeText(string str)
    {
        // The notice text is the loading panel's second child label, so reordering that panel's
        // children changes which label shows the countdown.
        loadingPanel.transform.GetChild(1).GetComponent<UILabel>().text = str;
    }

    void RealStart()
    {
        OpenLoadingPanel();
        GameStart();

        string eventname = "StartGameF";        
        var startGameEventArgs = new System.Collections.Generic.Dictionary<string, object>{ 
             {"userCnt", UserManager.GetInst().GetUserCount()}
        };

        UnityEngine.Cloud.Analytics.UnityAnalytics.CustomEvent(eventname, startGameEventArgs);   
        
        // The user count and the single-play flag are copied into PlayerManager as the values of
        // the last match.
        PlayerManager.GetInst().lastMatchUserCount = UserManager.GetInst().GetUserCount();
        PlayerManager.GetInst().lastIsSinglePlay = PlayerManager.GetInst().IS_SINGLE_PLAY;

    }

    public void Play()
    {
        gameStartBtnClicked = true;

        if (UserManager.GetInst().IsRoomMaster())
        {
            // Only the master broadcasts the start; other clients reach Play through RecvMsg.
            MatchServer.GetInst().Send("{\"api\":\"bc\", \"ref\":{\"start\":1}}");
        }


        loadingPanel.SetActive(true);

        if (UserManager.GetInst().GetUserCount() == 4)
        {
            waitCount = 3;
            SetNoticeText(LanguageManager.GetInst().GetText("ROOM_STARTING", waitCount.ToString()));
        }
        else
        {
            waitCount = 5;
            SetNoticeText(LanguageManager.GetInst().GetText("WAITINGPLAYERS", waitCount.ToString()));
        }
    }

    void GameStart()
    {
        MatchServer.GetInst().m_curMapName = MapManager.GetInst().ChoiceMap(4);//always use 4 user map        
        MatchServer.GetInst().SendStartMsg();
    }

    void OpenLoadingPanel()
    {
        loadingPanel.SetActive(true);
        SetNoticeText("Loading..");
    }

    public void RecvMsg(JsonObjectCollection jsonData)
    {
		print(jsonData.ToString());
		
        string userSrl = jsonData["userSrl"].GetValue().ToString();
        User user = UserManager.GetInst().GetUser(userSrl);

        JsonObjectCollection data = (JsonObjectCollection)jsonData["data"];

        if (data["start"] != null)//game start
        {
            int isStartCommand = int.Parse(data["start"].GetValue().ToString());

            // The master ignores a start message, since its countdown already begins in its own
            // Play.
            if (isStartCommand == 1 && !UserManager.GetInst().IsRoomMaster())
            {
                Play();
            }
        }
        else if (data["chat"] != null)
        {
            string text = data["chat"].GetValue().ToString();
            UpdateChat(user, text);
        }
    }



    void ClearChat()
    {
        for (int i = chatGrid.GetChildList().Count - 1; i >= 0; i--)
        {
            UILabel label = chatGrid.GetChild(i).GetComponent<UILabel>();
            label.text = string.Empty;
        }
    }

    void UpdateChat(User user, string text)
    {
        string writeString = user.id + " : "+text;

        // Scrolls the chat up one line: each label takes the text and font of the one below it,
        // the top line is dropped, and the last label receives the new message. With labels A, B,
        // C, a new line D leaves B, C, D.
        for (int i = 0; i < chatGrid.GetChildList().Count - 1; i++)
        {
            UILabel label1 = chatGrid.GetChild(i).GetComponent<UILabel>();
            UILabel label2 = chatGrid.GetChild(i + 1).GetComponent<UILabel>();

            label1.bitmapFont = label2.bitmapFont;
            label1.text = label2.text;
        }

        UILabel label = chatGrid.GetChild(chatGrid.GetChildList().Count - 1).GetComponent<UILabel>();
        label.text = writeString;
        // The font is chosen per sender and moves with the text as lines scroll up.
        label.bitmapFont = LanguageManager.GetInst().GetNguiFontDataByUser(user);        
    }

    public void RefreshUserList()
    {
        //start button
        startBtn.gameObject.SetActive(UserManager.GetInst().IsRoomMaster());

        // Exactly four slots are refreshed by index, whatever the current user count.
        for (int i = 0; i < 4; i++)
        {            
            User user = UserManager.GetInst().GetUser(i);

            char_charSlot slot = userList.GetChild(i).GetComponent<char_charSlot>();
            slot.RefreshInfo(user);
        }

        string startBtnName = "lobby_start_btn";
        startBtn.GetComponent<BoxCollider>().enabled = true;
        // Alone in the room, the master sees the lobby_startb_btn sprite and cannot press start;
        // with two or more players the normal sprite and the collider return.
        if (UserManager.GetInst().GetUserCount() == 1)
        {
            startBtnName = "lobby_startb_btn";
            startBtn.GetComponent<BoxCollider>().enabled = false;
        }

        startBtn.GetComponent<UIButton>().normalSprite = startBtnName;


        startBtn.transform.GetChild(0).GetComponent<UISprite>().spriteName = startBtnName;
    }
}
