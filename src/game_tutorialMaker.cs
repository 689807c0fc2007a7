/*
 * Places and removes tutorial hint markers. It shows a fading exclamation mark on a unit, bobbing
 * arrows above special-item and visible item-box tiles taken from the map's tile list, and bobbing
 * arrows at given ground points. Each arrow it creates is recorded in one of two lists, so
 * DetachObjArrows and DetachGroundArrows can destroy them in bulk. The exclamation mark is not
 * tracked and removes itself. The lists are created in Start, so the attach methods rely on Start
 * having run before them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class game_tutorialMaker : MonoBehaviour {
	public GameObject exclamationMark;
	public GameObject spArrow; // SpecialItem 을 지칭하는 화살표
	public GameObject groundArrow;

	public List<GameObject> objArrows;
	public List<GameObject> groundArrows;

	/// <summary>
	/// Fresh empty lists, which the Add calls in the attach methods need to be non-null.
	/// </summary>
	private void CreateList() {
		objArrows = new List<GameObject>();
		groundArrows = new List<GameObject>();
	}

	void Start () {
		this.CreateList();
	}

	void Update () {

	}

	/// <summary>
	/// Parents a copy of the mark to the unit so it follows it, offset up and to the right in local
	/// space. It stays fully opaque for 1 second, then its alpha fades from 1 to 0 over 0.5
	/// seconds, and then it is destroyed.
	/// </summary>
	public void ShowExclamationMark(Unit unit) {
		GameObject objExMark = GameObject.Instantiate(exclamationMark) as GameObject;
		objExMark.transform.parent = unit.transform;
		objExMark.transform.localPosition = new Vector3(0.6f, 0.9f, -1.0f);
		objExMark.transform.localScale = Vector3.one;
		
        iTween.ValueTo(objExMark, iTween.Hash("from", 1, "to", 0, 
											  "delay", 1.0f,
                                              "time", 0.5f,
                                              "onupdate", new Action<float> ((val) => {
                                                  // The null check covers the mark being destroyed
                                                  // before the tween ends, for example when the unit
                                                  // and with it its children are destroyed; Unity's
                                                  // overloaded null comparison then reports it as
                                                  // null.
                                                  if (objExMark != null) {
                                                      tk2dSprite sprite = objExMark.GetComponent<tk2dSprite>();
                                                      Color color = sprite.color;
                                                      color.a = val;
                                                      sprite.color = color;
                                                  }                                          
                                              }),
                                              "oncomplete", new Action<System.Object> ((arg) => {
                                                  if (objExMark != null) {
                                                      GameObject.Destroy(objExMark); 
                                                  }
                                              })
                                              ));
		
	}

	public void AttachSpArrow() {
		int n = 0;
		int o = 0;
		int p = 0;

		GameObject tileObj = null;

		// Only the returned tile object is inspected here.
		for(int i = 0; i < MapManager.GetInst().tileMap.GetTilePrefabsListCount(); i++) {
			MapManager.GetInst().tileMap.GetTilePrefabsListItem(i, out n, out o, out p, out tileObj);
			// Every tile carrying an Sp_obj component gets its own arrow, so several special items
			// give several arrows.
			if (tileObj.GetComponent<Sp_obj>() != null) {
				GameObject obj = GameObject.Instantiate(spArrow) as GameObject;
				obj.transform.parent = tileObj.transform;
				obj.transform.localPosition = new Vector3(0.0f, 0.3f, 0.0f);
				obj.transform.localScale = Vector3.one;

				objArrows.Add(obj);
				// A local-space ping-pong between y 0.3 and 0.4 makes the arrow bob 0.1 above the
				// tile, taking 0.5 seconds each way.
				iTween.MoveTo(obj, iTween.Hash("position", new Vector3(0.0f, 0.4f, 0.0f), 
                                              "time", 0.5f, 
                                              "islocal", true,
                                              "looptype", iTween.LoopType.pingPong,
                                              "easetype", iTween.EaseType.easeInOutSine));			
			}
		}
	}

	public void AttachItemBoxArrow() {
		int n = 0;
		int o = 0;
		int p = 0;
		
		GameObject tileObj = null;
		
		for(int i = 0; i < MapManager.GetInst().tileMap.GetTilePrefabsListCount(); i++) {
			MapManager.GetInst().tileMap.GetTilePrefabsListItem(i, out n, out o, out p, out tileObj);
			// Item boxes whose renderer is disabled get no arrow. This arrow sits higher than the
			// special-item one (0.6 to 0.7) and uses the same spArrow prefab.
			if (tileObj.GetComponent<ItemBox_obj>() != null && tileObj.renderer.enabled) {
				GameObject obj = GameObject.Instantiate(spArrow) as GameObject;
				obj.transform.parent = tileObj.transform;
				obj.transform.localPosition = new Vector3(0.0f, 0.6f, 0.0f);
				obj.transform.localScale = Vector3.one;
				
				objArrows.Add(obj);
				iTween.MoveTo(obj, iTween.Hash("position", new Vector3(0.0f, 0.7f, 0.0f), 
				                               "time", 0.5f, 
				                               "islocal", true,
				                               "looptype", iTween.LoopType.pingPong,
				                               "easetype", iTween.EaseType.easeInOutSine));			
			}
		}
	}

	/// <summary>
	/// The arrow has no parent, so its local position is a world position, and z is taken from y.
	/// For example, point (2, 5) starts at (2, 5.1, -115) and bobs up to (2, 5.3, -115) over 0.6
	/// seconds each way.
	/// </summary>
	public void AttachGroundArrow(Vector2 point) {
		GameObject obj = GameObject.Instantiate(groundArrow) as GameObject;
		obj.transform.localPosition = new Vector3(point.x, point.y + 0.1f, point.y - 120.0f);
		obj.transform.localScale = Vector3.one;
			
		groundArrows.Add(obj);
		iTween.MoveTo(obj, iTween.Hash("position", new Vector3(point.x, point.y + 0.3f, point.y - 120.0f), 
		                               "time", 0.6f, 
		                               "islocal", true,
		                               "looptype", iTween.LoopType.pingPong,
		                               "easetype", iTween.EaseType.easeInOutSine));		
	}

	/// <summary>
	/// Destroys every tracked ground arrow and empties the list so the next batch starts from
	/// nothing.
	/// </summary>
	public void DetachGroundArrows() {
		foreach(GameObject gObj in groundArrows) {
			GameObject.Destroy(gObj);
		}
		groundArrows.Clear();
	}

	/// <summary>
	/// Does the same for the tile arrows made by both AttachSpArrow and AttachItemBoxArrow.
	/// </summary>
	public void DetachObjArrows() {
		foreach(GameObject gObj in objArrows) {
			GameObject.Destroy(gObj);
		}	
		objArrows.Clear();
	}
}
