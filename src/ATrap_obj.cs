/*
 * Trap object tied to bushes: BushAreaCheck registers it in the hide list of a bush on its own iso
 * tile and dims it, Destroy removes it from that list, and Bush_obj toggles its renderer as the
 * local player enters or leaves that bush group.
 */
using UnityEngine;

public class ATrap_obj : ObjBase
{
	private bool _isHideObject;
	private int _bushNumber;
	public ATrap_obj()
		: base()
	{
	}

	public void Start()
	{
		InitBase2();
	}

	public void Destroy()
	{
		// Only a trap that found a bush is in a hide list, so the others skip the removal.
		if(_isHideObject == true)
		{
			BushManager.GetInst().RemoveBushHideObject(_bushNumber, this);
		}
	}

    public void BushAreaCheck(Unit unit)
	{
		foreach(Bush_obj bush in BushManager.GetInst().GetBushList())
		{
			if(bush)
			{
				int myX, myY, bX, bY;
				MapManager.GetInst().GetIsoTilePos(transform.position, out myX, out myY);
				MapManager.GetInst().GetIsoTilePos(bush.transform.position, out bX, out bY);
				// Matches on the iso tile's X and Y.
				if(myX == bX && myY == bY)
				{
					// If several bushes share the tile, each one registers the trap and
					// _bushNumber keeps the last one's group.
					BushManager.GetInst().AddBushHideObject(bush.GetGroupNum(), this);
					transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, bush.transform.localPosition.z - 1);

					// 트랩 그림 반투명 처리.
					tk2dSprite tkSprite = GetComponent<tk2dSprite>();
					Color color = tkSprite.color;
					color.a = 0.5f;
					tkSprite.color = color;

					_isHideObject = true;
					_bushNumber = bush.GetGroupNum();

					// Hidden unless the local player is already inside this bush group.
					if (unit.sceneMaker.myUnit.bushId != bush.GetGroupNum())
					{
						renderer.enabled = false;
					}
				}
			}
		}
	}

    public override ObjBase.ObjType GetObjType()
    {
        return ObjType.ATrap;
    }
}
