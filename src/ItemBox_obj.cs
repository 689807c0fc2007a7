/*
 * Runs a timed pickup box that appears, lets one unit stand on it to fill a progress bar, then
 * gives that unit a random buff or curse and later appears again. TimeStamp drives the hidden and
 * visible cycle through pop, first_, timer and time_. CollisionEvent claims the box for the first
 * live unit and advances its opening on each call. NotCollisionEvent and CloseBox cancel an
 * opening. Open clears pop, which hands control back to TimeStamp for the respawn countdown.
 */
using UnityEngine;
using SmoothMoves;

public class ItemBox_obj : ObjBase
{
    //아이템박스 패턴
    public enum ItemBoxType
    {
        Buff = 0,
        Curse = 1,
        Active = 2,

    }

    /// <summary>
    /// Counts up only until the first appearance, when it is compared against afterTime.
    /// </summary>
    float timer = 0.0f;
    bool first_ = false;

    /// <summary>
    /// Seconds since the last Open, which resets it; TimeStamp uses it both for the 2-second open
    /// animation and for the afterTime2 respawn delay.
    /// </summary>
    float time_ = 0.0f;
    [SerializeField]
    public ItemBoxType boxType = ItemBoxType.Buff;
    [SerializeField]
    public SmoothMoves.BoneAnimation bAni;

    /// <summary>
    /// True while the box is visible and can be claimed; TimeStamp does nothing while it is set.
    /// </summary>
    bool pop = false;
    string ani_name;
    string second_name;

    /// <summary>
    /// Unit currently opening the box, mirrored in that unit's itemBox field, so CloseBox clears
    /// both.
    /// </summary>
    Unit owner_ = null;
    float openElapsedTime = 0.0f;
    float openTime = 0.0f;
    float afterTime = 0.0f;
    float afterTime2 = 0.0f;
    public tk2dUIProgressBar progressBar;
    float openTimeReduce = 0.0f;

    /// <summary>
    /// While true, the owner's progress does not advance, though the box stays claimed.
    /// </summary>
    public bool islunch = false;

    public Unit GetOwner()
    {
        return owner_;
    }

    // Use this for initialization
    public new void Start()
    {
        base.Start();
        time_ = 0;
        timer = 0;
        pop = false;
        first_ = false;

        // Stays hidden until TimeStamp shows it after afterTime seconds.
        this.renderer.enabled = false;
        CloseBox();
        InitBoxProperty();


    }
    /// <summary>
    /// Sets the appear delays, open duration and animation by type. Curse rolls new random delays
    /// on every call, and TimeStamp calls this again after each opening, so each respawn gets a
    /// fresh roll.
    /// </summary>
    void InitBoxProperty()
    {
        if (boxType == ItemBoxType.Buff)
        {
            afterTime = 3.5f;
            afterTime2 = 10;
            openTime = 1;

            ani_name = "obj_goodbox";
        }
        else if (boxType == ItemBoxType.Active)
        {
            afterTime = 3.5f;
            afterTime2 = 10;
            openTime = 1;

            ani_name = "obj_nomalbox";
        }
        else if (boxType == ItemBoxType.Curse)
        {
            afterTime = Chemi.Random.Range(8f, 10f);
            afterTime2 = Chemi.Random.Range(12f, 15f);
            openTime = 1.25f;
            ani_name = "obj_debuffbox";
        }


        // Name of the open animation, e.g. obj_goodbox becomes obj_goodbox_ani; Open plays it and
        // TimeStamp stops it.
        second_name = ani_name + "_ani";
    }

    public override ObjBase.ObjType GetObjType()
    {
        return ObjType.ItemBox;
    }

    public override void TimeStamp(float rSec)
    {
        if (pop == false)
        {
            timer += rSec;

            // First appearance only; after it first_ stays true and later cycles go through the
            // else branch.
            if (timer > afterTime && first_ == false)
            {
                pop = true;
                this.renderer.enabled = true;

                first_ = true;
                bAni.Play(ani_name);
                bAni.Rewind(ani_name);
            }
            else
            {
                if (first_)
                {
                    time_ += rSec;

                    // About 2 seconds after Open, the open animation is stopped and the box
                    // hidden; the renderer check makes this run once per cycle.
                    if (time_ > 2 && this.renderer.enabled == true)
                    {
                        bAni.Stop(second_name);
                        bAni.Rewind(second_name);
                        InitBoxProperty();

                        this.renderer.enabled = false;
                    }
                    else
                    {
                        // Counted from Open, so a Buff box opened at 0 is hidden at 2 and shown
                        // again just after 10; a Curse box waits 12 to 15 seconds.
                        if (time_ > afterTime2)
                        {
                            // In the tutorial the box is not shown again; returning early keeps it
                            // hidden while time_ keeps counting.
                            if (Tutorial.GetInst().IsEnable())
                            {
                                return;
                            }
                            pop = true;
                            this.renderer.enabled = true;
                            progressBar.Value = 0;

                            bAni.Play(ani_name);
                            bAni.Rewind(ani_name);

                        }

                    }
                }
            }
        }
    }
    public bool IsEnable()
    {
        return pop;
    }


    /// <summary>
    /// Acts only while pop is set, so a second call in the same cycle does nothing.
    /// </summary>
    void Open(Unit unit_)
    {
        if (pop)
        {
            pop = false;
            bAni.Play(second_name);
            time_ = 0;

            Buff.BuffType new_state = (Buff.BuffType)ItemManager.GetInst().RandomGetItem(boxType);

            if (boxType == ItemBoxType.Curse)
            {
                // Only a unit's first curse box can be swapped to ChangeNotMe, and the flag is set
                // whether or not the skill is present.
                if (unit_.isFirstCurseEat == false)
                {
                    unit_.isFirstCurseEat = true;
                    float skill_value = unit_.user.GetSkillValuePer(Skill.SkillType.FirstCurseBoxEatChange, 0, unit_);
                    if (skill_value > 0)
                    {
                        new_state = Buff.BuffType.ChangeNotMe;
                    }
                }


                SoundManager.GetSingleton().PlayShot("snd_box2");

                // The extra curse sound plays only when a unit of another user takes the box.
                if (unit_.user != UserManager.GetInst().myUser)
                {
                    SoundManager.GetSingleton().PlayShot("snd_curse");
                }


            }
            else if (boxType == ItemBoxType.Active)
            {

                SoundManager.GetSingleton().PlayShot("snd_box1");
            }

            // In the tutorial the tutorial handler receives the pickup and no buff is applied.
            if (Tutorial.GetInst().IsEnable())
            {
                Tutorial.GetInst().EatItemBox(unit_);

            }
            else
            {
                Buff buff_ = new Buff(unit_, new_state);
                // Buffs marked m_canOverlap go through EatItem, the rest through AddBuff.
                if (buff_.m_canOverlap)
                {
                    unit_.EatItem(buff_);
                }
                else
                {
                    unit_.AddBuff(buff_);
                }
                
                
            }
            

        }
    }

    /// <summary>
    /// When the owner leaves, its progress drops to zero, so opening needs one unbroken stay; other
    /// units leaving are ignored.
    /// </summary>
    public override void NotCollisionEvent(Unit ignoreUnit)
    {
        if (owner_ == null)
        {
            return;
        }

        if (owner_ == ignoreUnit)
        {
            progressBar.Value = 0f;
            CloseBox();
        }

    }

    public void SetEnable(bool is_)
    {
        pop = is_;

    }

    public void CloseBox()
    {
        openElapsedTime = 0;
        if (owner_)
        {
            owner_.itemBox = null;
        }
        owner_ = null;
        progressBar.renderer.enabled = false;
        progressBar.Foreground.renderer.enabled = false;

    }

    public override Vector3 CollisionEvent(int row, int col, int index, Unit collidee, Vector3 o_position_)
    {
        // Only the first live unit to touch a visible, unclaimed box becomes its owner; others are
        // ignored until it is released.
        if (pop && owner_ == null && !collidee.isDead)
        {
            owner_ = collidee;
            owner_.itemBox = this;
            progressBar.renderer.enabled = true;
            progressBar.Foreground.renderer.enabled = true;
            // Read once when the box is claimed and used below as a fraction added to each step.
            openTimeReduce = owner_.user.GetSkillValue(Skill.SkillType.OpenBoxTimeReduce, 0, null);

            if (Tutorial.GetInst().IsEnable())
            {

                Tutorial.GetInst().OpenItemBoxFirst(collidee, this);

            }


            if (boxType == ItemBoxType.Active)
            {


                float skill_value = owner_.user.GetSkillValuePer(Skill.SkillType.OpenItemBoxTimeZero, 0, null);

                // With the matching skill, elapsed time starts full, so the block below opens the
                // box in this same call; Buff boxes have no such shortcut.
                if (skill_value != 0)
                {
                    openElapsedTime = openTime;
                }
            }
            else if (boxType == ItemBoxType.Curse)
            {


                float skill_value = owner_.user.GetSkillValuePer(Skill.SkillType.OpenCurseBoxTimeZero, 0, null);

                if (skill_value != 0)
                {
                    openElapsedTime = openTime;
                }
            }


        }
        // Runs on every collision call from the owner, including the one that just claimed the
        // box.
        if (pop && owner_ == collidee)
        {
            if (collidee.isDead)
            {
                CloseBox();
            }
            else
            {

                float deltime = owner_.GetNetDeltaTime();
                // OpenBoxTimeReduce scales the unit's step, e.g. a step of 0.1 with openTimeReduce 0.5
                // becomes 0.15.
                deltime += deltime * openTimeReduce;
                if (islunch)
                {
                    deltime = 0;
                }

                
                openElapsedTime += deltime;

                // For example, a Curse box (openTime 1.25) with 0.5 elapsed shows 0.4.
                float progress = Mathf.Clamp01(openElapsedTime / openTime);

                //배치된 유닛이 박스에 떨어지는 시간의 유닛의 NetDeltaTime값 반영에 따라 각자의 캐릭터의 오픈시간 조절

                progressBar.Value = progress;

                if (openElapsedTime >= openTime)
                {

                    Open(owner_);

                    // Open receives owner_ before CloseBox sets it to null and releases both
                    // sides.
                    CloseBox();
                }
            }
        }

        // The position is returned unchanged; the box never moves the unit.
        return o_position_;
    }
}
