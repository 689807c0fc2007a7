/*
 * In each LateUpdate, when the shared AutoClick flag is set, it clears the flag and calls the
 * empty OnClick after a delay; GameStart shows the small map panel and then either hands the start
 * to the tutorial or picks a map for the current user count.
 */
using UnityEngine;
using System.Collections;

public class ready_readyBtn : MonoBehaviour {

    public ready_sceneMaker sceneMaker;
    public GameObject mapSmallPanel;

    void Start() 
	{

    }

    void OnDestroy()
    {

    }

    void GameStart()
    {
		print("started");
        mapSmallPanel.SetActive(true);
    
        if (Tutorial.GetInst().IsEnable())
        {
            Tutorial.GetInst().GameStart();
        }
        else
        {            
            MatchServer.GetInst().m_curMapName = MapManager.GetInst().ChoiceMap(UserManager.GetInst().GetUserCount()); 
        }
    }


    void OnClick()
    {    
			
    }
	void DoGameStartBtnClick()
	{
		if(AutoClick.Instance.isWorking)
		{
			StartCoroutine( BtnClickAfterDelay());
			AutoClick.Instance.isWorking=false;
		}	
	}
	
	IEnumerator  BtnClickAfterDelay()
	{
		// clickDelayMs is in milliseconds, so a value of 500 becomes a 0.5 second wait.
		yield return new WaitForSeconds(AutoClick.Instance.clickDelayMs / 1000f);
        OnClick();
	}

	// Update is called once per frame
	void LateUpdate () {
		DoGameStartBtnClick();			
	}
}
