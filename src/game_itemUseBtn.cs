using UnityEngine;

public class game_itemUseBtn : MonoBehaviour 
{
	private void OnClick() 
	{
    // Only raises the flag; the use queue reads it and moves on by itself.
    m_SceneMaker.m_rItemUseQueue.m_bNextWaitingFlg = true;
	}

  public game_sceneMaker              m_SceneMaker = null;
}
