/*
 * Moves a unit to another warp tile when it steps on, but only if pCollisionUnit.RemoveKey()
 * returns true. A once-per-visit set, like the trap's, stops a unit that stays on the tile from
 * triggering on every call. The new position is both set on the unit and returned.
 */
using UnityEngine;

public class Warp_obj : ObjBase 
{
	// Use this for initialization
	new public void Start () 
    {
        InitBase2();
    }

    public override ObjType GetObjType()
    {
        return ObjType.Warp;
    }

    System.Collections.Generic.Dictionary<Unit, bool> alreadyEats_ = new System.Collections.Generic.Dictionary<Unit, bool>();
    public override void NotCollisionEvent(Unit pCollisionUnit)
    {
        alreadyEats_.Remove(pCollisionUnit);
      
    }
    public override Vector3 CollisionEvent(int row, int col, int index, Unit pCollisionUnit, Vector3 o_position_)
    {
        if (alreadyEats_.ContainsKey(pCollisionUnit) == false)
        {
            alreadyEats_[pCollisionUnit] = true;
            // When RemoveKey returns false the unit stays put and is not tried again until it
            // leaves.
            if (pCollisionUnit.RemoveKey())
            {

                tk2dTileMap tileMap = MapManager.GetInst().tileMap;
                for (int i = 0; i < tileMap.GetTilePrefabsListCount(); i++)
                {
                    int x, y, z;
                    x = y = z = 0;
                    GameObject Outprefab = null;

                    tileMap.GetTilePrefabsListItem(i, out x, out y, out z, out Outprefab);

                    // Picks the first other warp on the object layer of the tile map, so with
                    // several warps the target depends on list order.
                    if (z == (int)BlockType.Object && Outprefab && Outprefab != gameObject)
                    {
                        ObjBase warp = Outprefab.GetComponent<ObjBase>();
                        if (warp && warp.GetObjType() == ObjType.Warp)
                        {
                            pCollisionUnit.SetPosition(Outprefab.transform.localPosition);
                            // Returned so the caller goes on from the destination instead of the
                            // old position.
                            o_position_ = Outprefab.transform.localPosition;
                            break;
                        }
                    }
                }
            }
        }
        return o_position_;
    }
}
