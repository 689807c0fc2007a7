using UnityEngine;

public class game_specialSkillBtn : MonoBehaviour {
	public game_sceneMaker sceneMaker;

	void OnClick ()
	{
		// Only raises the flag; the local unit sends it with its next moving data.
		sceneMaker.myUnit.skill2Pressed = true;
	}
}
