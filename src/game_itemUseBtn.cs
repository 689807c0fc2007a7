using UnityEngine;

public class game_itemUseBtn : MonoBehaviour 
{
	private void OnClick() 
	{
    // Only raises the flag; the local unit sends it with its next moving data.
    m_SceneMaker.myUnit.itemUsePressed = true;
	}

  public game_sceneMaker              m_SceneMaker = null;
}
