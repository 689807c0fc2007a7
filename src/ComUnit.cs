/*
 * Drives a computer-controlled unit in a tag game. On a fixed thinking interval, AIThink picks a
 * state from the path distance to the tagger or to other units, and AIAct or ThinkInFreedom turn
 * that state into a planned tile route. The route is stored as a queue of isometric tiles in
 * path_point, which MovingCheck consumes every frame to produce a movement direction. AIRecvNetPos
 * ties these together each frame and forwards the direction, an edge flag and a one-shot skill
 * flag to the base Unit's RecvSingleData and RecvNetPos. cur_state decides what AIAct does, while
 * target_state keeps a longer-lived goal across thinks until it completes or stops being valid.
 */
using System.Collections.Generic;
using UnityEngine;
using Algorithms;

public class ComUnit : Unit
{
    /// <summary>
    /// cur_state selects AIAct's branch. target_state holds the goal chosen by ThinkInFreedom
    /// (eEatItem, eEatCurse, eEatSP, eAvoid, or eChase only until the end of that call) across
    /// thinks.
    /// </summary>
    private enum AIState
    {
        eNone,
        eChase,
        eRunaway,
        eAvoid,
        eHide,
        eEatItem,
        eEatCurse,
        eEatSP
    }

    /// <summary>
    /// When false, AIRecvNetPos still steers along any existing path and forwards input, but no new
    /// thinking or acting happens.
    /// </summary>
    public bool isAIThink = true;

    /// <summary>
    /// Time carried toward the next think; thinking_term (0.2 s, set in Start) is the interval
    /// between thinks.
    /// </summary>
    private float accumulated_time;
    private float thinking_term;
    /// <summary>
    /// Normalized movement direction sent as input each frame; zero means stand still.
    /// </summary>
    private Vector2 axis_last;
    /// <summary>
    /// Queue of isometric tiles to walk; MovingCheck pops the head when the unit's tile matches it.
    /// </summary>
    private List<Point> path_point;
    /// <summary>
    /// Destinations queued by MoveToReserv; each is routed with MoveTo only after path_point runs
    /// out.
    /// </summary>
    private List<Point> path_point_reserved;
    /// <summary>
    /// Route planned by AIThink or ThinkInFreedom in path-finder coordinates; AIAct converts it
    /// into path_point. A null value leaves the existing path_point untouched.
    /// </summary>
    private List<PathFinderNode> path;
    /// <summary>
    /// Path length in steps at or under which a unit counts as a threat; Start sets 5, and twice
    /// this is the danger radius around pickups in ThinkInFreedom.
    /// </summary>
    private int OVER_THREAT_DISTANCE;
    private AIState cur_state, target_state;
    /// <summary>
    /// Object and tile of the current eat or avoid goal, rechecked each think until reached or no
    /// longer valid.
    /// </summary>
    private GameObject target;
    private Point destination;

    /// <summary>
    /// axis_edge is rebuilt by every AIAct and forwarded to RecvNetPos; it is raised only when
    /// isOverAcc, which every AIThink resets, marks a threat within OVER_THREAT_DISTANCE.
    /// </summary>
    private bool axis_edge;
    private bool is_item_use;
    private bool use_skill;
    private bool isOverAcc;
    /// <summary>
    /// Latches once a runner has drifted far enough to roam freely; cleared only when the tagger
    /// comes within OVER_THREAT_DISTANCE while the runner is not hiding.
    /// </summary>
    private bool isGrave;
    /// <summary>
    /// Sets sample counts: 5+5*level runaway spots (20 at level 3), 5+2*level when the threat is
    /// dead or still, and 3+level avoid spots.
    /// </summary>
    int threat_level = 3;

	/// <summary>
	/// Calls base.Start first, then resets the AI state; with thinking_term 0.2, AIThink runs at
	/// most once per 0.2 s of accumulated deltaTime.
	/// </summary>
	void Start ()
    {
        base.Start();
        target_state = cur_state = AIState.eNone;
        path_point = new List<Point>();
        path_point_reserved = new List<Point>();
        thinking_term = 0.2f;
        accumulated_time = 0.0f;
        OVER_THREAT_DISTANCE = 5;

    }

    //Public Method
    public void SetDifficultLevel(int aLevel) {
        // Takes effect on the next AIAct or ThinkInFreedom, since threat_level is read only when
        // sample counts are computed.
        threat_level = aLevel;
    }

    //Public Method
    public void AIRecvNetPos(float deltaTime)
    {
        // The while loop drains every whole interval but AIThink runs once: with 0.05 carried and
        // deltaTime 0.5, 0.55 loses two terms of 0.2, leaving 0.15, and one think happens.
        accumulated_time += deltaTime;
        if (accumulated_time >= thinking_term)
        {
            while (accumulated_time >= thinking_term)
            {
                accumulated_time -= thinking_term;
            }

            if (isAIThink)
            {
                AIThink();
                AIAct();
            }
        }

        // MovingCheck runs on every call, even between thinks, so the unit keeps following
        // path_point and turns at each reached tile.
        MovingCheck();
        
        // is_item_use is true for exactly one call after use_skill is set. It is passed to
        // RecvNetPos and then cleared, so each skill request fires once.
        is_item_use = false;
        if (use_skill)
        {
            is_item_use = true;
            use_skill = false;
        }

        // Milliseconds are truncated: a deltaTime of 0.0166 s becomes 16. Both calls receive the
        // same direction.
        RecvSingleData(viewPos, new Vector3(axis_last.x, axis_last.y, 0), (int)(deltaTime * 1000.0f));
        RecvNetPos(sendPos, new Vector3(axis_last.x, axis_last.y, 0), axis_edge, false, is_item_use, (int)(deltaTime*1000.0f));
    }

    public override void TagMe()
    {
        base.TagMe();
        // Clearing target_state makes the next think drop any eat or avoid goal and replan as the
        // tagger.
        target_state = AIState.eNone;
    }

    public override void ChangeTagger(Unit previous, Unit next)
    {
        // The unit that stopped being tagger, if computer-controlled, loses its goal so its next
        // think replans as a runner.
        base.ChangeTagger(previous, next);
        ComUnit pUnit= previous as ComUnit;
        if(pUnit != null)
        {
            pUnit.target_state= AIState.eNone;
        }
    }

    public override void EatItem(Buff item)
    {
        base.EatItem(item);
        // Each branch only requests a skill through use_skill, which AIRecvNetPos turns into
        // is_item_use on its next call; buff types not listed leave use_skill unchanged.
        if (IsTagger())
        {
            if (item.GetType() == Buff.BuffType.Scanner)
            {
                //curse
                use_skill = true;
            }
            else if (item.GetType() == Buff.BuffType.Transparent)
            {
                //curse
                use_skill = true;
            }
        }
        else
        {
            if (item.GetType() == Buff.BuffType.Scanner)
            {
                use_skill = true;
            }
            else if (item.GetType() == Buff.BuffType.Transparent)
            {
                use_skill = true;
            }
            else if (item.GetType() == Buff.BuffType.NetAttack)
            {
                // NetAttack is requested only when a tagger exists; lastNetDir then points from
                // this unit toward the tagger, normalized.
                Unit tagger = (MapManager.GetInst().tagger != null)? MapManager.GetInst().tagger.unit : null;
                if(tagger != null)
                {
                    use_skill = true;
                    lastNetDir = tagger.netPos - netPos;
                    lastNetDir.Normalize();
                }
            }
        }
    }

    /// <summary>
    /// Arrival is by tile index, not position: when netPos maps to the head tile, it is popped and
    /// the direction is aimed at the next tile's center; otherwise axis_last keeps its last value.
    /// </summary>
    void MovingCheck()
    {
        int x, y; 
        MapManager.GetInst().GetIsoTilePos(netPos, out x, out y);
        if (path_point.Count > 0)
        {
            if (x == path_point[0].x && y == path_point[0].y)
            {
                path_point.RemoveAt(0);
                //Unit 도착
                if (path_point.Count > 0)
                {
                    Vector3 next_dest = MapManager.GetInst().GetTileCenterPos(path_point[0].x, path_point[0].y);
                    Vector2 moving_axis = AABB.V2(next_dest - netPos);
                    moving_axis.Normalize();
                    axis_last = moving_axis;
                }
                else
                {
                    // Route finished: stop, then take the next reserved destination, or, for a
                    // chasing tagger, head straight at the closest unit without following tiles.
                    axis_last = Vector3.zero;
                    Vector3 cur_dest = MapManager.GetInst().GetTileCenterPos(x, y);
                    if (path_point_reserved.Count > 0)
                    {
                        // MoveTo rebuilds path_point from the current tile, so the next call
                        // starts steering along it.
                        MoveTo(path_point_reserved[0]);
                        path_point_reserved.RemoveAt(0);
                    }
                    else if(IsTagger() && cur_state == AIState.eChase)
                    {
                        List<PathFinderNode> path = null;
                        Point nearest;
                        int closest_distance;
                        // chase_target is null when no other live unit is reachable; the unit then
                        // stays still.
                        Unit chase_target = FindCloserUnit(out path, out nearest, out closest_distance);
                        if (chase_target != null)
                        {
                            Vector2 moving_axis = AABB.V2(chase_target.netPos - netPos);
                            moving_axis.Normalize();
                            axis_last = moving_axis;
                        }
                    }
                }
            }
        }
        else
        {
            // With no route the unit stands still, except that an sp goal whose tile it already
            // occupies pulls it toward that tile's center.
            axis_last = Vector3.zero;
            if (target_state == AIState.eEatSP && destination == new Algorithms.Point(x, y))
            {
                Vector3 next_dest = MapManager.GetInst().GetTileCenterPos(x, y);
                Vector2 moving_axis = AABB.V2(next_dest - netPos);
                moving_axis.Normalize();
                axis_last = moving_axis;
            }
        }
    }

    public void MoveToReserv(Point destination)
    {
        path_point_reserved.Add(destination);
    }

    /// <summary>
    /// path_point is cleared before searching, so when FindPath returns null the unit ends with no
    /// route and stops.
    /// </summary>
    public void MoveTo(Point destination)
    {
        int x, y;
        MapManager.GetInst().GetIsoTilePos(netPos, out x, out y);

        path_point.Clear();
        List<PathFinderNode> path = null;
        path = MapManager.GetInst().FindPath(new Algorithms.Point(x, y), new Algorithms.Point(destination.x, destination.y));
        if (path != null)
        {
            foreach (var item in path)
            {
                Algorithms.Point iso_point = MapManager.GetInst().ConvertOrthToIsoCoord(item.x, item.y);
                // Each path node is converted to isometric coordinates and its y mirrored as 128
                // minus y, the same mapping as ConvertPathTileToIsoTile and RegistPathPoint.
                iso_point.y = 128 - iso_point.y;
                path_point.Add(iso_point);
            }
        }
    }

    /// <summary>
    /// Distance in path steps from obj's tile to the unit's tile; int.MaxValue for a null unit or
    /// no path, so such a pickup never falls within the danger radius in ThinkInFreedom.
    /// </summary>
    int DistanceObjFromUnit(GameObject obj, Unit unit)
    {
        int x, y;
        if (unit == null)
            return int.MaxValue;

        MapManager.GetInst().GetIsoTilePos(obj.transform.position, out x, out y);
        int cx, cy;
        MapManager.GetInst().GetIsoTilePos(unit.netPos, out cx, out cy);
        List<PathFinderNode> path = MapManager.GetInst().FindPath(new Point(x, y), new Point(cx, cy));

        if (path != null)
            return path.Count;
        else
            return int.MaxValue;
    }

    /// <summary>
    /// Path from this unit's tile to the given unit's tile; unit must not be null.
    /// </summary>
    List<PathFinderNode> FindPath(Unit unit)
    {
        int x, y;
        MapManager.GetInst().GetIsoTilePos(netPos, out x, out y);
        
        int cx,cy;
        MapManager.GetInst().GetIsoTilePos(unit.netPos, out cx, out cy);

        return MapManager.GetInst().FindPath(new Point(x,y), new Point(cx,cy));
    }

    /// <summary>
    /// Picks the enemy with the lowest adjusted path length. Units sharing this unit's user (itself
    /// included), dead units and units on tile (0,0) are skipped. A transparent unit outside any
    /// bush, or a hidden unit in another bush, adds 15 steps unless this unit has Scanner: one 8
    /// steps away scores 23 and loses to a plain unit 20 steps away. Outputs stay null, (-1,-1) and
    /// int.MaxValue when nothing is reachable.
    /// </summary>
    Unit FindCloserUnit(out List<PathFinderNode> path, out Point nearest, out int closest_distance)
    {
        int x, y;
        MapManager.GetInst().GetIsoTilePos(netPos, out x, out y);
        closest_distance = int.MaxValue;
        List<PathFinderNode> target_path = null;
        Unit closest_unit = null;
        path = null;
        nearest = new Point(-1, -1);
        foreach (GameObject item in sceneMaker.units)
        {
            Unit unit = item.GetComponent<Unit>();
            if (user != unit.user && !unit.isDead)
            {
                int cx, cy;
                MapManager.GetInst().GetIsoTilePos(unit.netPos, out cx, out cy);
                if (cx == 0 && cy == 0)
                    continue;

                target_path = MapManager.GetInst().FindPath(new Point(x, y), new Point(cx, cy));
                if (target_path != null)
                {
                    int distance = target_path.Count;

                    if (unit.IsOnTransparent() && unit.bush == null && !IsOnBuff(Buff.BuffType.Scanner))
                    {
                        distance += 15;
                    }
                    else if (unit.isHidden && !IsOnBuff(Buff.BuffType.Scanner) && unit.bushId != bushId)
                    {
                        distance += 15;
                    }
                        
                    // The comparison is strict, so on a tie the earlier unit in units wins.
                    if (distance < closest_distance)
                    {
                        closest_distance = distance;
                        path = target_path;
                        closest_unit = unit;
                        nearest = new Point(cx, cy);
                    }
                }
            }
        }
        return closest_unit;
    }

    /// <summary>
    /// Maps a path-finder node to the isometric tile used by path_point, with y mirrored as 128
    /// minus y.
    /// </summary>
    Point ConvertPathTileToIsoTile(PathFinderNode node)
    {
        Point temp = MapManager.GetInst().ConvertOrthToIsoCoord(node.x, node.y);
        return new Point(temp.x, 128 - temp.y);
    }

    /// <summary>
    /// Replaces path_point with the converted route; a null path keeps the old route, so the unit
    /// continues toward its previous target.
    /// </summary>
    void RegistPathPoint(List<PathFinderNode> path)
    {
        if (path != null)
        {
            path_point.Clear();
            foreach (var item in path)
            {
                Algorithms.Point iso_point = MapManager.GetInst().ConvertOrthToIsoCoord(item.x, item.y);
                iso_point.y = 128 - iso_point.y;
                path_point.Add(iso_point);
            }
        }
    }

    /// <summary>
    /// Nearest active tile prefab whose name contains "sp", by straight-line distance from netPos
    /// rather than path length. Returns (-1,-1), float.MaxValue and a null out_sp when none exists.
    /// </summary>
    Point FindSp(out float distance, out GameObject out_sp)
    {
        int x, y;
        MapManager.GetInst().GetIsoTilePos(netPos, out x, out y);
        out_sp = null;
        distance = float.MaxValue;
        int tileX = 0, tileY = 0,layer = 0;
    
        GameObject tempPrefab = null;

        Point target = new Point(-1, -1);
        for (int i = 0; i < MapManager.GetInst().tileMap.GetTilePrefabsListCount(); i++)
        {
            MapManager.GetInst().tileMap.GetTilePrefabsListItem(i, out tileX, out tileY, out layer, out tempPrefab);
            if (tempPrefab.activeSelf && tempPrefab.name.Contains("sp"))
            {
                float temp_dist = Vector2.Distance(AABB.V2(netPos), AABB.V2(tempPrefab.transform.position));
                if (temp_dist < distance)
                {
                    distance = temp_dist;
                    out_sp = tempPrefab;
                    int sp_x, sp_y;
                    MapManager.GetInst().GetIsoTilePos(tempPrefab.transform.position, out sp_x, out sp_y);
                    target = new Point(sp_x, sp_y);
                }
            }
        }
        return target;
    }
    /// <summary>
    /// Same search as FindSp for names containing "bush", but without the activeSelf check and
    /// returning only the tile.
    /// </summary>
    Point FindBush()
    {
        int x, y;
        MapManager.GetInst().GetIsoTilePos(netPos, out x, out y);

        float distance = float.MaxValue;
        int tileX = 0, tileY = 0, layer = 0;

        GameObject tempPrefab = null;
        Point target = new Point(-1, -1);

        for (int i = 0; i < MapManager.GetInst().tileMap.GetTilePrefabsListCount(); i++)
        {
            MapManager.GetInst().tileMap.GetTilePrefabsListItem(i, out tileX, out tileY, out layer, out tempPrefab);
            if (tempPrefab.name.Contains("bush"))
            {
                float temp_dist = Vector2.Distance(AABB.V2(netPos), AABB.V2(tempPrefab.transform.position));
                if (temp_dist < distance)
                {
                    distance = temp_dist;
                    int bush_x, bush_y;
                    MapManager.GetInst().GetIsoTilePos(tempPrefab.transform.position, out bush_x, out bush_y);
                    target = new Point(bush_x, bush_y);
                }
            }
        }
        return target;
    }

    /// <summary>
    /// Nearest enabled box of the given type that is unowned or owned by this unit, by
    /// straight-line distance; (-1,-1) and float.MaxValue when none.
    /// </summary>
    Point FindItemBox(ItemBox_obj.ItemBoxType type, out float distance, out GameObject out_item)
    {
        int x, y;
        MapManager.GetInst().GetIsoTilePos(netPos, out x, out y);
        out_item = null;
        distance = float.MaxValue;
        int tileX = 0, tileY = 0, layer = 0;
        GameObject tempPrefab = null;
        Point target = new Point(-1, -1);
        for (int i = 0; i < MapManager.GetInst().tileMap.GetTilePrefabsListCount(); i++)
        {
            MapManager.GetInst().tileMap.GetTilePrefabsListItem(i, out tileX, out tileY, out layer, out tempPrefab);
    
            if (tempPrefab.name.Contains("Box"))
            {                
                ItemBox_obj itemBox = tempPrefab.GetComponent<ItemBox_obj>();
                if(itemBox != null)
                {
                    if (itemBox.boxType == type && itemBox.IsEnable())
                    {
                        if (itemBox.GetOwner() == null || itemBox.GetOwner() == this)
                        {
                            float temp_dist = Vector2.Distance(AABB.V2(netPos), AABB.V2(tempPrefab.transform.position));
                            if (temp_dist < distance)
                            {
                                distance = temp_dist;
                                out_item = tempPrefab;
                                int item_x, item_y;
                                MapManager.GetInst().GetIsoTilePos(tempPrefab.transform.position, out item_x, out item_y);
                                target = new Point(item_x, item_y);
                            }
                        }
                    }
                }
            }
        }
        return target;
    }


    //AI로직
    void AIThink()
    {
        int x, y;
        MapManager.GetInst().GetIsoTilePos(netPos, out x, out y);

        List<PathFinderNode> path = null;
        Point nearest = new Point(-1, -1);
        // Reset each think so the skill and edge flags fire only while a threat is in range.
        isOverAcc = false;

        if (IsTagger())
        {
            int closest_distance;
            FindCloserUnit(out path, out nearest, out closest_distance);
            // A null path means no enemy is reachable, which falls through to the other branch.
            if (path != null && closest_distance <= OVER_THREAT_DISTANCE)
            {
                isOverAcc = true;
                this.path = MapManager.GetInst().FindPath(new Point(x, y), nearest);
                cur_state = AIState.eChase;
                // Dropping target_state abandons any eat or avoid goal, so ThinkInFreedom replans
                // once the chase ends.
                target_state = AIState.eNone;
            }
            else
            {
                if (IsOnTransparent())
                {
                    this.path = MapManager.GetInst().FindPath(new Point(x, y), nearest);
                    // Only cur_state changes here; target_state keeps whatever goal it had.
                    cur_state = AIState.eChase;
                }
                else
                {                
                    ThinkInFreedom(out nearest);
                }

                // This assignment also overrides the path set in the transparent branch above. In
                // both cases the path goes to nearest.
                if (nearest != new Point(-1, -1))
                    this.path = MapManager.GetInst().FindPath(new Point(x, y), nearest);
                else
                    this.path = null;
            }
        }
        else
        {
            Unit tagger = (MapManager.GetInst().tagger != null)? MapManager.GetInst().tagger.unit : null;
            if (tagger == null)
            {
                ThinkInFreedom(out nearest);
                if (nearest != new Point(-1, -1))
                    this.path = MapManager.GetInst().FindPath(new Point(x, y), nearest);
                else
                    this.path = null;
            }
            else
            {
                // Path steps to the tagger; a null path leaves cur_state and this.path as they
                // were.
                path = FindPath(tagger);
                //몬스터 상태 정의
                if (path != null && path.Count <= OVER_THREAT_DISTANCE)
                {
                    // A hiding runner stays hidden unless it shares the tagger's bush; otherwise
                    // it flees and clears isGrave.
                    if (cur_state != AIState.eHide)
                    {
                        cur_state = AIState.eRunaway;
                        isGrave = false;
                    }
                    else if (bush != null && bushId == tagger.bushId)
                    {
                        cur_state = AIState.eRunaway;
                    }
                    isOverAcc = true;
                    target_state = AIState.eNone;
                }
                else if(path != null)
                {
                    // Straight-line distance, unlike the step count used above.
                    float distance = Vector2.Distance(AABB.V2(tagger.netPos), AABB.V2(netPos));

                    if (IsOnTransparent() && distance > 6)
                    {
                        nearest = FindBush();
                        if (nearest != new Point(-1, -1))
                        {
                            cur_state = AIState.eHide;
                            this.path = MapManager.GetInst().FindPath(new Point(x, y), nearest);
                        }
                    }
                    else if (!isGrave && path.Count < 10)
                        this.path = null;
                    else if (cur_state != AIState.eHide)
                    {
                        // A runner whose tagger is 6 to 9 steps away keeps its cur_state with no
                        // new path until isGrave latches; from then on it roams freely until the
                        // tagger is again within 5 steps.
                        isGrave = true;
                        ThinkInFreedom(out nearest);
                        if (nearest != new Point(-1, -1))
                            this.path = MapManager.GetInst().FindPath(new Point(x, y), nearest);
                        else
                            this.path = null;
                    }
                    else
                        this.path = null;
                }
            }
        }
    }

    /// <summary>
    /// Turns cur_state into path_point. eChase and the goal states register this.path; eRunaway
    /// instead samples walkable tiles around the unit and routes to the best-scored one. eNone does
    /// nothing, so the previous route is kept.
    /// </summary>
    void AIAct()
    {
        int x, y;
        MapManager.GetInst().GetIsoTilePos(netPos, out x, out y);

        axis_edge = false;
        if (cur_state == AIState.eChase)
        {
            if (isOverAcc)
            {
                use_skill = true;
                axis_edge = true;
            }
            RegistPathPoint(this.path);
        }
        else if (cur_state == AIState.eRunaway)
        {
            int closest_distance;
            if (isOverAcc)
            {
                use_skill = true;
                axis_edge = true;
            }
            
            // re_x is the sampling half-width in x (y spans twice that) and re_y the sample count:
            // at threat_level 3, 20 samples in a box of x±3, y±6 around the unit.
            int re_x = 3;
            int re_y = 5+5*threat_level;
            int ee_x = 0;
            int ee_y = 0;
            List<PathFinderNode> path = null;
            // The threat is the tagger, or with no tagger the closest enemy; with neither, AIAct
            // returns and leaves path_point as it is.
            Unit escape = (MapManager.GetInst().tagger != null)? MapManager.GetInst().tagger.unit : null;
            if(escape == null)
            {
                Point nearest = new Point(-1, -1);
                escape = FindCloserUnit(out path, out nearest, out closest_distance);
                if (escape == null)
                    return;
            }
            
            // A dead or motionless threat widens the box to x±8, y±16 with 5+2*threat_level
            // samples (11 at level 3); a transparent threat cuts the samples to 3.
            if(escape.isDead || escape.netDir == Vector3.zero)
            {
                re_x = 8;
                re_y = 5 + 2 * threat_level;
            }
            else if (escape.IsOnTransparent())
            {
                re_y = 3;
            }


            int tx = x;
            int ty = y;

            // Unit vector pointing away from the threat, the reference for the direction bonus
            // below.
            Vector3 dr = netPos - escape.netPos;
            dr.Normalize();
            Vector2 base_vector = AABB.V2(dr);

            int ex;
            int ey;
            MapManager.GetInst().GetIsoTilePos(netPos, out tx, out ty);
            MapManager.GetInst().GetIsoTilePos(escape.netPos, out ex, out ey);

            List<float> lengths = new List<float>();
            Dictionary<float, Point> lengths_and_points = new Dictionary<float, Point>();
            // Each sample scores ten times its straight-line distance from the threat, plus 20
            // when the route's first step leans away from the threat.
            for (int i = 0; i < re_y; ++i)
            {
                Point p = FindRandomPlace(new Point(tx - re_x, ty - (re_x*2)), new Point(tx + re_x, ty + (re_x*2)));

                if (lengths_and_points.ContainsValue(p))
                    continue;

                Vector3 t_pos = MapManager.GetInst().GetTileCenterPos(p.x, p.y);
                float length = Vector2.Distance(AABB.V2(escape.netPos), AABB.V2(t_pos));
                float cost = length*10;

                path = MapManager.GetInst().FindPath(new Point(x, y), p);
                // A candidate is kept only if the threat is dead or its tile is not on the route,
                // so routes through the threat are dropped; samples with no path of at least two
                // nodes are kept only when the threat is dead.
                bool distanceBonus = escape.isDead;
                if (path != null && path.Count > 1)
                {
                    if (!IsContainsPoint(path, new Point(ex, ey)))
                        distanceBonus = true;

                    Point next_tile = ConvertPathTileToIsoTile(path[1]);
                    Vector2 nextDir = MapManager.GetInst().GetTileCenterPos(next_tile.x, next_tile.y) - AABB.V2(netPos);
                    nextDir.Normalize();

                    Vector2 dest45 = Quaternion.AngleAxis(45, Vector3.forward) * base_vector;
                    Vector2 destM45 = Quaternion.AngleAxis(-45, Vector3.forward) * base_vector;
                    // Acos of the dot is below π/2 exactly when the dot is positive, so the bonus
                    // applies within 90° of either 45° rotation of the away vector, that is within
                    // 135° of it: a sideways step still earns 20, a step straight at the threat
                    // does not.
                    if (Mathf.Acos(Vector2.Dot(nextDir, dest45)) < Mathf.PI / 2.0f || Mathf.Acos(Vector2.Dot(nextDir, destM45)) < Mathf.PI / 2.0f)
                    {
                        cost += 20;
                    }
                }

                // The dictionary is keyed by cost, so a later candidate with exactly equal cost is
                // discarded.
                if (!lengths.Contains(cost) && distanceBonus)
                {
                    lengths.Add(cost);
                    lengths_and_points.Add(cost, p);
                }
            }
            // Sorted descending, so lengths[0] is the highest cost; with no candidates, path_point
            // keeps its old route.
            lengths.Sort();
            lengths.Reverse();
            if(lengths.Count>0) 
            {
                ee_x = lengths_and_points[lengths[0]].x;
                ee_y = lengths_and_points[lengths[0]].y;

                RegistPathPoint(MapManager.GetInst().FindPath(new Point(x, y), new Point(ee_x, ee_y)));
            }
        }
        else if (cur_state == AIState.eEatCurse)
        {
            RegistPathPoint(this.path);
        }
        else if (cur_state == AIState.eEatItem)
        {
            RegistPathPoint(this.path);
        }
        else if (cur_state == AIState.eEatSP)
        {
            RegistPathPoint(this.path);
        }
        else if (cur_state == AIState.eHide)
        {
            RegistPathPoint(this.path);
        }
        else if (cur_state == AIState.eAvoid)
        {
            RegistPathPoint(this.path);
        }

    }

    /// <summary>
    /// Checks whether the route crosses an isometric tile by converting each node the same way as
    /// path_point.
    /// </summary>
    bool IsContainsPoint(List<PathFinderNode> list, Point point)
    {
        foreach (var item in list)
        {
            if (ConvertPathTileToIsoTile(item) == point)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Picks random walkable tiles in [min, max). The upper bounds are excluded if
    /// Chemi.Random.Range follows the int convention. After 1000 misses it returns (0,0), which
    /// callers do not treat as a failure.
    /// </summary>
    Point FindRandomPlace(Point min, Point max)
    {
        int loop = 0;

        while (true)
        {
            if (loop >= 1000)
            {
                print("nono");
                break;
            }
            ++loop;
            int x = Chemi.Random.Range(min.x, max.x);
            int y = Chemi.Random.Range(min.y, max.y);
            bool canstop = MapManager.GetInst().IsWay(x, y);
            if (canstop)
            {
                return new Point(x, y);
            }
        }
        return new Point(0, 0);
    }

    /// <summary>
    /// With no goal, weighs the active box, curse box and sp pickup by distance rank and draws one
    /// at random; if none is drawn, a tagger chases and a runner picks a far spot. With a goal, it
    /// checks the goal still holds and otherwise replans. It ends by copying target_state into
    /// cur_state.
    /// </summary>
    void ThinkInFreedom(out Point nearest)
    {
        Dictionary<AIState, int> percentage_list = new Dictionary<AIState, int>();
        // Weights by distance rank among the candidates found: nearest 50, then 25, then 13; at
        // most three candidates exist, so the last entry is never read.
        int[] reference = new int[4] { 50, 25, 13, 6 };

        nearest = new Point(-1, -1);
        //item
        Unit tagger = (MapManager.GetInst().tagger != null)? MapManager.GetInst().tagger.unit : null;

        Point itemPoint, curseItemPoint, spPoint;
        GameObject itemObj, curseItemObj, spObj;
        Unit enemy = tagger;

        if (target_state == AIState.eNone)
        {
            List<float> lengths = new List<float>();
            float item_length;
            // One needs sp at least half of spMax and the other below half, so at most one of the
            // active box and sp enters the list; the active box is also skipped while in a bush.
            if ((itemPoint = FindItemBox(ItemBox_obj.ItemBoxType.Active, out item_length, out itemObj)) != new Point(-1, -1) 
                && bush == null && sp >= spMax * 0.5f)
            {
                lengths.Add(item_length);
            }
            float curse_item_length;
            if ((curseItemPoint = FindItemBox(ItemBox_obj.ItemBoxType.Curse, out curse_item_length, out curseItemObj)) != new Point(-1, -1))
            {
                lengths.Add(curse_item_length);
            }

            float sp_length;
            if ((spPoint = FindSp(out sp_length, out spObj)) != new Point(-1, -1) && sp < spMax * 0.5f)
            {
                lengths.Add(sp_length);
            }
            lengths.Sort();

            // Example: curse box at 2.0 and active box at 4.0 rank 0 and 1, weights 50 and 25; a
            // runner whose active box is within 10 steps of the tagger gets 25-30, clamped to 0,
            // so that option is dropped.
            if (lengths.IndexOf(item_length) != -1)
            {
                int _val = reference[lengths.IndexOf(item_length)];
                if (!IsTagger())
                {
                    if (DistanceObjFromUnit(itemObj, enemy) <= OVER_THREAT_DISTANCE*2)
                    {
                        _val -= 30;
                    }
                    _val = Mathf.Max(0, _val);
                }
                if (_val > 0)
                {
                    percentage_list.Add(AIState.eEatItem, _val);
                }
            }

            if (lengths.IndexOf(curse_item_length) != -1)
            {
                int _val = reference[lengths.IndexOf(curse_item_length)];
                if (IsTagger())
                {
                    // A tagger favors curse boxes: the nearest one weighs 100.
                    _val += 50;
                }
                else
                {
                    if (DistanceObjFromUnit(curseItemObj, enemy) <= OVER_THREAT_DISTANCE*2)
                    {
                        _val -= 30;
                    }
                    _val = Mathf.Max(0, _val);
                }
                if (_val > 0)
                {
                    percentage_list.Add(AIState.eEatCurse, _val);
                }
            }

            if (lengths.IndexOf(sp_length) != -1)
            {
                int _val = reference[lengths.IndexOf(sp_length)];
                if (!IsTagger())
                {
                    if (DistanceObjFromUnit(spObj, enemy) <= OVER_THREAT_DISTANCE*2)
                    {
                        _val -= 50;
                    }
                    _val = Mathf.Max(0, _val);
                }
                if (_val > 0)
                {
                    percentage_list.Add(AIState.eEatSP, reference[lengths.IndexOf(sp_length)]);
                }
            }

            int maxPercent = 0;

            // maxPercent is the total weight, e.g. 100+25 = 125 for a tagger with a nearest curse
            // box and a second-nearest active box.
            foreach (var item in percentage_list)
            {
                maxPercent += item.Value;
            }

            // The dice walks entries in enumeration order, subtracting weights until it reaches
            // zero or below; with an empty list the loop never runs and destState stays eNone.
            int dice = Chemi.Random.Range(1, maxPercent);
            AIState destState = AIState.eNone;
            foreach (var item in percentage_list)
            {
                destState = item.Key;
                dice -= item.Value;
                if (dice <= 0)
                {
                    break;
                }
            }
            if (destState == AIState.eEatItem)
            {
                nearest = itemPoint;
                destination = nearest;
                target = itemObj;
            }
            else if (destState == AIState.eEatCurse)
            {
                nearest = curseItemPoint;
                destination = nearest;
                target = curseItemObj;
            }
            else if (destState == AIState.eEatSP)
            {
                nearest = spPoint;
                destination = nearest;
                target = spObj;
            }
            else if (destState == AIState.eNone)
            {
                //avoid
                if (IsTagger())
                {
                    int closest_distance;
                    List<PathFinderNode> path = null;
                    // A tagger with nothing chosen targets the closest enemy; nearest stays
                    // (-1,-1) if none is reachable.
                    FindCloserUnit(out path, out nearest, out closest_distance);
                    destState = AIState.eChase;
                }
                else
                {
                    // Samples 3+threat_level walkable spots (6 at level 3) within x±10, y±20,
                    // scoring each by path length from the tagger; with no tagger one spot is
                    // sampled and its path starts and ends on that spot.
                    int max_escape = 3 + threat_level;
                    if (tagger == null)
                    {
                        max_escape = 1;
                    }

                    List<int> dists = new List<int>();
                    Dictionary<int, Point> points = new Dictionary<int, Point>();

                    int tx, ty;
                    MapManager.GetInst().GetIsoTilePos(netPos, out tx, out ty);
                    int distance = 10;

                    for (int i = 0; i < max_escape; ++i)
                    {
                        Point p = FindRandomPlace(new Point(tx - distance, ty - (distance*2)), new Point(tx + distance, ty + (distance*2)));

                        if (points.ContainsValue(p))
                            continue;

                        int tagger_x, tagger_y;
                        if (tagger != null)
                            MapManager.GetInst().GetIsoTilePos(tagger.netPos, out tagger_x, out tagger_y);
                        else
                        {
                            tagger_x = p.x;
                            tagger_y = p.y;
                        }

                        List<PathFinderNode> path = MapManager.GetInst().FindPath(new Point(tagger_x, tagger_y), p);

                        if (path != null)
                        {
                            int val = path.Count;
                            dists.Add(val);
                            // points is keyed by path length, so a spot tied with an earlier one
                            // is not stored, though dists still records its length.
                            if (!points.ContainsKey(val))
                            {
                                points.Add(val, p);
                            }
                        }
                    }
                    dists.Sort();
                    dists.Reverse();
                    // With no reachable spot sampled, nearest stays (-1, -1) and nothing is set.
                    // Equal lengths keep the first point seen.
                    if (dists.Count > 0)
                    {
                        nearest = points[dists[0]];
                        destination = nearest;

                        destState = AIState.eAvoid;
                    }
                }
            }
            target_state = destState;
        }
        else
        {
            // An item or curse goal ends when the box is disabled, or for a runner when another
            // unit owns it; an sp goal ends when the pickup deactivates; an avoid goal ends on
            // reaching its tile.
            int x, y;
            MapManager.GetInst().GetIsoTilePos(netPos, out x, out y);

            if (target_state == AIState.eEatItem || target_state == AIState.eEatCurse)
            {
                if (target.GetComponent<ItemBox_obj>().IsEnable() == false 
                    || (!IsTagger() && target.GetComponent<ItemBox_obj>().GetOwner() != null && target.GetComponent<ItemBox_obj>().GetOwner() != this))
                {
                    target_state = AIState.eNone;
                }
                else
                {
                    nearest = destination;
                }
            }
            else if (target_state == AIState.eEatSP)
            {
                if (target.activeSelf == false)
                {
                    target_state = AIState.eNone;
                }
                else
                {
                    nearest = destination;
                }
            }
            else if (target_state == AIState.eAvoid)
            {
                nearest = destination;
                if (new Point(x, y) == destination)
                {
                    target_state = AIState.eNone;
                }
            }

            if (target_state == AIState.eNone)
            {
                // target_state is eNone here, so this call takes the planning branch and recurses
                // no further.
                ThinkInFreedom(out nearest);
            }
        }
        // cur_state follows the goal so AIAct registers the planned route; an eChase goal is then
        // cleared so the chase is re-evaluated on every think.
        cur_state = target_state;

        if (target_state == AIState.eChase)
        {
            target_state = AIState.eNone;
        }
    }
}
