/*
 * Respawning Sp pickup: hidden at start, shown after 3.5 seconds of TimeStamp ticks, and after
 * each pickup shown again 30 seconds later, giving 6 Sp to the unit that collects it.
 */
using UnityEngine;

public class Sp_obj : ObjBase 
{
    bool popped_ = false;

	// Use this for initialization
	new public void Start () 
    {
        InitBase2();
        // Deactivated at once, and TimeStamp only counts while the object is inactive.
        this.gameObject.SetActive(false);
        
        timer = 0;
        time_ = 0;
	}

    public override ObjType GetObjType()
    {
        return ObjType.Sp;
    }

    float timer = 0.0f;
    float time_ = 0.0f;

    public override void TimeStamp(float rSec)
    {
        float FirstPopTime = 3.5f;

        float time_after = 30;
        if (!gameObject.activeSelf)
        {
            if (popped_ == false)
            {
                timer += rSec;

                if (timer > FirstPopTime)
                {
                    this.gameObject.SetActive(true);
                    popped_ = true;
                }

            }
            else
            {
                time_ += rSec;
                if (time_ > time_after)
                {

                    // In the tutorial only the first appearance happens and later respawns are
                    // held back.
                    if (Tutorial.GetInst().IsEnable())
                    {
                        return;
                    }
                    this.gameObject.SetActive(true);
                }


            }

        }
    }

    public override Vector3 CollisionEvent(int row, int col, int index, Unit collidee, Vector3 o_position_)
    {
        if (gameObject.activeSelf)
        {
            this.gameObject.SetActive(false);

            // Restarts the 30-second respawn count from the moment of pickup.
            this.time_ = 0;

            SoundManager.GetSingleton().PlayShot("snd_sp_eat");

            collidee.OffsetSp(6f);



            if (Tutorial.GetInst().IsEnable())
            {
                Tutorial.GetInst().EatSp(collidee);
            }
        }

        return o_position_;
    }
}
