using System.Net.Json;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class ready_itemBtn : MonoBehaviour {
    void Start() {

    }

    void Update() {

    }

    public ReadyItem.ItemType type;

    public int GetGold() {
        ReadyItem info = ReadyItemManager.GetInst().GetReadyItem((int)type);

        int gold = info.GetGold();

        return gold;
    }

    public bool IsSelected() {
        return GetComponent<UIToggle>().value;
    }

    public void OnClick() {
        ready_sceneMaker sceneMaker = GameObject.Find("/SceneMaker").GetComponent<ready_sceneMaker>();

        // 골드가 없는 상황에 하려 한다.
        if (!PlayerManager.GetInst().isCheckGold(GetGold()) && IsSelected()) {
            //사고창을 띄우며 다시 체크 해제시킨다.
            sceneMaker.OpenOkPanel("골드가 부족합니다.");
            // The toggle flips before OnClick runs, so a checked toggle here means the player just
            // tried to select an item without enough gold.
            StartCoroutine(SetCheckValue(false));
            return;
        }

        // The chosen items' gold is held back until the game starts.
        int usedGold = 0;
        foreach (ready_itemBtn item in FindObjectsOfType(typeof(ready_itemBtn))) {
            if (item.IsSelected()) {
                usedGold += item.GetGold();
            }
        }
        PlayerManager.GetInst().SetGoldReducer(usedGold);
    }

    // Toggle은 체크 해제시키는 기능이 없음. 체크까지만 시켜능듯.
    IEnumerator SetCheckValue(bool value) {
        // 우리가 조정하려는 Toggle은 바로 지금 클릭한 그놈이다.
        // 그런 후 수정 할 수 있음. 벨류를 강제로 바꾸기
        yield return new WaitForEndOfFrame();
        // 토글 수정해도 괜찮아요!
        GetComponent<UIToggle>().value = value;
    }

    public void Refresh(ReadyItem readyItem) {
        string sImageName = string.Empty;
        if (readyItem != null) {
            // Image names follow "ready_item" plus the image id plus "_btn"; a null item shows the
            // empty-slot button.
            sImageName = "ready_item" + readyItem.GetImgId() + "_btn"; ;
        } else {
            sImageName = "ready_sitem_empty_btn";
        }

        transform.FindChild("Background").GetComponent<UISprite>().spriteName = sImageName;
        GetComponent<UIButton>().normalSprite = sImageName;
    }
}
