/*
 * Bush that hides units: Init reads its group number from the tile map's object layer and
 * registers with BushManager. CollisionEvent handles a unit entering or staying in the bush and
 * NotCollisionEvent its exit; both set the unit's bushId, bush and isHidden. Seen from the local
 * player (sceneMaker.myUnit), they also show or hide other units and the traps listed for the
 * group, so bushes sharing a group number act as one hiding area.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class Bush_obj : ObjBase
{
	private int _bushNum;

	public Bush_obj() : base()
	{
	}

	public void Init()
	{
		InitBase2();

		trans = base.transform;

		// Without a tile map the bush keeps group 0, the value units use for not being in any
		// bush, and is not registered.
		if(MapManager.GetInst().tileMap != null)
		{
			int tX, tY;
			MapManager.GetInst().GetIsoTilePos(base.transform.position, out tX, out tY);
			int tileId = MapManager.GetInst().tileMap.GetTile(tX, tY, (int)BlockType.Object);
			tk2dRuntime.TileMap.TileInfo tileInfo = MapManager.GetInst().tileMap.GetTileInfoForTileId(tileId);

			_bushNum = tileInfo.intVal;
			BushManager.GetInst().AddBush(this);
		}
	}

	public int GetGroupNum()
	{
		return _bushNum;
	}

    public override ObjBase.ObjType GetObjType()
    {
        return ObjType.Bush;
    }

	public void Shake()
	{
		transform.localScale = new Vector3(1.0f, 0.7f, 1.0f);

		StartCoroutine(ShakeAni());
	}

    IEnumerator ShakeAni()
    {
		// Stopping the named tween first lets a repeat shake restart from the squashed scale set
		// in Shake instead of competing with a running tween.
		iTween.StopByName(gameObject, "bushShake");
        yield return new WaitForSeconds(0.01f);

        iTween.ScaleTo(gameObject, iTween.Hash("name", "bushShake", "scale", Vector3.one, "time", 0.5f, "easetype", iTween.EaseType.easeOutElastic));
    }

	public override void NotCollisionEvent(Unit unit)
	{
        // Ignores units not in this particular bush, such as one that moved straight into another
        // bush.
        if (unit.bushId == 0 || unit.bush != this)
			return;

		// Saved before bushId is cleared, because the trap list lookup below needs the group just
		// left.
		int oldGroup = unit.bushId;

		Shake();

		unit.bushId = 0;
		unit.bush = null;
		unit.isHidden = false;

        if (unit != unit.sceneMaker.myUnit)
        {
            unit.SetVisible(true);
        }
		else
		{
            // With a Scanner buff the local player hides neither units nor traps on leaving.
            if (unit.IsOnBuff(Buff.BuffType.Scanner) == false)
			{
				foreach(GameObject gobj in unit.sceneMaker.units)
				{
					Unit other = gobj.GetComponent<Unit>();
					// bushId is already 0 here, so only players who are inside some bush are
					// hidden.
					if(unit != other && unit.bushId != other.bushId)
						other.SetVisible(false);
				}
				
				List<ObjBase> list = BushManager.GetInst().GetBushHideObjectList(oldGroup);
				if(list != null)
				{
					foreach(ObjBase obj in list)
					{
						obj.renderer.enabled = false;
					}
				}
			}
		}

		// Restores the unit's own alpha after the half alpha set while inside.
		unit.OnAlphaUpdate(unit.alpha);
	}

	public override Vector3 CollisionEvent (int row, int col, int index, Unit unit, Vector3 new_pos)
	{
		// Still inside the same bush, so only refresh the half alpha.
		if(unit.bush == this)
        {
            if (unit.IsOnTransparent() == false || unit.sceneMaker.myUnit.IsOnBuff(Buff.BuffType.Scanner))
            {
                unit.OnAlphaUpdate(0.5f);
            }
			return new_pos;
        }

		// Moving straight from one bush into another shakes the one left, whose NotCollisionEvent
		// then returns early.
		if(unit.bush != null)
		 	unit.bush.Shake();

		unit.bushId = _bushNum;
		unit.bush = this;

        if (unit.IsTagger() == false)
        {
            Unit taggerUnit;
            if (MapManager.GetInst().tagger != null)
            {
                taggerUnit = MapManager.GetInst().tagger.unit;
            }
            else
            {
                taggerUnit = null;
            }

			if(taggerUnit != null)
			{
				// 술래가 봐도 술래간의 거리가 6 이상이거나 자신의 투명성 버프가 걸렸다면 안보이게 한다.
				float dist = Vector2.Distance(AABB.V2(taggerUnit.netPos), AABB.V2(unit.netPos));
                // For example, a tagger 7 units away hides the unit, while at 5 a non-transparent
                // unit keeps its current isHidden value.
                if (dist > 6.0f || unit.IsOnTransparent() == true)
				{
					unit.isHidden = true;
				}
			}
        }

		if (Tutorial.GetInst().IsEnable())
		{
			Tutorial.GetInst().BushIn(unit);
		}

		Shake();
		SoundManager.GetSingleton().PlayShot("snd_bush");

		if(unit.itemBox != null)
		{
			unit.itemBox.CloseBox();
		}

        if (unit != unit.sceneMaker.myUnit)
		{
            // A remote unit in a bush disappears for the local player unless they share the group
            // or the local player has a Scanner buff.
            if (unit.bushId != unit.sceneMaker.myUnit.bushId && unit.sceneMaker.myUnit.IsOnBuff(Buff.BuffType.Scanner) == false)
            {
                unit.SetVisible(false);
            }
		}
		else
		{
            foreach (GameObject gobj in unit.sceneMaker.units)
			{
				Unit other = gobj.GetComponent<Unit>();
                if (unit != other && unit.bushId == other.bushId)
				{
					bool bVisible = true;

                    // Transparent units in the same bush stay invisible unless the local player
                    // has a Scanner.
                    if (other.IsOnTransparent() && unit.IsOnBuff(Buff.BuffType.Scanner) == false)
						bVisible = false;

					other.SetVisible(bVisible);
				}
            }

            List<ObjBase> list = BushManager.GetInst().GetBushHideObjectList(unit.bushId);
			if(list != null)
			{
				foreach(ObjBase obj in list)
				{
					obj.renderer.enabled = true;
				}
			}
		}

        // Half alpha for the local player, for non-transparent units, or when a scanner is
        // active.
        if (unit.IsOnTransparent() == false || unit.sceneMaker.myUnit.IsOnBuff(Buff.BuffType.Scanner) || unit == unit.sceneMaker.myUnit)
        {
            unit.OnAlphaUpdate(0.5f);
        }

		return new_pos;
	}

	public void Start()
	{
		Init();
	}
}
