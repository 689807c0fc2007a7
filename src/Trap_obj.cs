/*
 * Trap that hits each unit once per visit, taking 20 Hp when bHitTrap is set and 5 Sp otherwise.
 */
using UnityEngine;

public class Trap_obj : ObjBase 
{
    public bool bHitTrap = true;

	// Use this for initialization
    new public void Start()
    {
        InitBase2();
    }

    public override ObjType GetObjType()
    {
        return ObjType.Trap;
    }

    /// <summary>
    /// Used as a set of units still on the trap; NotCollisionEvent removes a unit, so it is hit
    /// again when it comes back.
    /// </summary>
    System.Collections.Generic.Dictionary<Unit, bool> alreadyEats_ = new System.Collections.Generic.Dictionary<Unit, bool>();
    public override void NotCollisionEvent(Unit ignoreUnit)
    {
        alreadyEats_.Remove(ignoreUnit);
    }
    public override Vector3 CollisionEvent(int row, int col, int index, Unit collidee, Vector3 o_position_)
    {

        if (alreadyEats_.ContainsKey(collidee) == false)
        {
            alreadyEats_[collidee] = true;

            if (bHitTrap)
            {
                collidee.OffsetHp(-20f);
            }
            else
            {
                collidee.OffsetSp(-5f);
            }
        }

        return o_position_;
    }

}
