/*
 * Base class for map objects: it holds the hooks a collision system calls (CollisionEvent,
 * NotCollisionEvent, TimeStamp, GetObjType), all empty here, and keeps each object's depth in step
 * with its height.
 */
using UnityEngine;

public class ObjBase : MonoBehaviour
{
    public bool isUmpa = false;
    public bool isDontCollision = false;
    public Transform trans;
    private Vector3 tempv3;
    /// <summary>
    /// Hides the MonoBehaviour enabled property; only UpdateDepth reads this field.
    /// </summary>
    public new bool enabled = true;

    public enum ObjType
    {
        None = 0,
        Box = 1,
        Sp = 2,
        ItemBox = 3,
        Trap = 4,
        Warp = 5,
        Bush = 6,
        ATrap = 7,

    }

    public virtual Vector3 CollisionEvent(int row, int col, int index, Unit collidee, Vector3 o_position_)
    {
        return o_position_;
    }

    public virtual void NotCollisionEvent(Unit ignoreUnit)
    {

    }

    public virtual ObjType GetObjType()
    {
        return ObjType.None;
    }


    /// <summary>
    /// Awake caches the transform, so trans is set before any Start calls InitBase2.
    /// </summary>
    protected void InitBase()
    {
        trans = transform;
        tempv3 = Vector3.zero;
    }

    /// <summary>
    /// Raises the object on y by MapManager.Z_OFFSET, plus 0.3 when isUmpa is set; subclasses that
    /// replace Start call this directly.
    /// </summary>
    protected void InitBase2()
    {
        float z = MapManager.Z_OFFSET;

        if (isUmpa)
        {
            z += 0.3f;
        }

        trans.localPosition += new Vector3(0,z,0);
    }

    public virtual void TimeStamp(float rSec)
    {

    }

    // Update is called once per frame
    protected void Update()
    {
    }

    /// <summary>
    /// Each physics step sets local z to world y minus 100, so depth follows vertical position.
    /// </summary>
    protected void UpdateDepth()
    {
        if (enabled)
        {
            tempv3.Set(trans.localPosition.x, trans.localPosition.y, trans.position.y -100f);
            trans.localPosition = tempv3;
        }
    }

    protected void FixedUpdate()
    {
        UpdateDepth();

    }

    protected void Awake()
    {
        InitBase();
    }

    // Use this for initialization
    protected void Start()
    {
        InitBase2();
    }
}
