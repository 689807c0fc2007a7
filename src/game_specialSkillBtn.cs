using UnityEngine;

public class game_specialSkillBtn : MonoBehaviour {
	public game_sceneMaker sceneMaker;

	void OnClick ()
	{
		// Only raises the flag on the play state; whatever consumes isUsingSpSkill acts on it
		// later.
		sceneMaker.playState.isUsingSpSkill = true;
	}
}
