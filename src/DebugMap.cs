/*
 * On Awake, picks debug_map in this object's popup list when AutoClick's debugMap flag is on.
 */
using UnityEngine;

public class DebugMap : MonoBehaviour
{
	private void Awake()
	{
		this.SelectDebugMap();
	}

	private void SelectDebugMap()
	{
		if (AutoClick.Instance.debugMap)
		{
			base.gameObject.GetComponent<UIPopupList>().value = "debug_map";
		}
	}
}
