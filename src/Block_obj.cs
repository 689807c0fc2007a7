/*
 * Box obstacle whose collision handler returns the proposed position unchanged, so it never alters
 * a unit's movement.
 */
using UnityEngine;

public class Block_obj : ObjBase
{
	public Block_obj() : base()
	{
	}

	public void Start()
	{
        InitBase2();
	}

	public override ObjBase.ObjType GetObjType()
	{
		return ObjType.Box;
	}

    public override Vector3 CollisionEvent(int row, int col, int index, Unit unit, Vector3 new_pos)
    {
        return new_pos;
    }
}
