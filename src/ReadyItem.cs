/*
 * Items bought before a match: the constructor fills the amount and duration for the types that
 * need them. Active applies the item to a unit by granting a buff through EatItem, raising maximum
 * HP by a fraction, adding SP, or attaching a timed buff with AddBuff. Types without an amount
 * keep 0, and only SpeedUp7Sec has a duration.
 */
using UnityEngine;
using System.Collections.Generic;


public class ReadyItem
{
    /// <summary>
    /// Values step by 100; ItemEnd is one past the last value.
    /// </summary>
    public enum ItemType
    {
        RandomItemGet = 100,
        HPMaxPlus10 = 200,
        FullSP = 300,
        DefenceDebuff = 400,
        HPMaxPlus5Spec = 500,
        HPMaxPlus10Spec = 600,
        SpeedUp7Sec = 700,
        DefenceTrap = 800,
        DefenceChange = 900,
        SpeedItemGet = 1000,
        TransparentItemGet = 1100,
        TrapItemGet = 1200,
        NetAttackItemGet = 1300,
        ItemEnd = 1301,
    };
    
    private ItemType _type;
    private int _price;
    private int _imgId;
    private string _name;
    private string _explain;
    /// <summary>
    /// A fraction of max HP for the HP types, the buff parameter for SpeedUp7Sec, and 9999 for
    /// FullSP.
    /// </summary>
    private float _amountvalue;
    private float _duringTime;

    public ReadyItem(ItemType targetType, int imgId, string strName, string strExplain, int price)
    {
        _type = targetType;
        _name = strName;
        _explain = strExplain;
        _price = price;
        _imgId = imgId;

        if (_type == ItemType.HPMaxPlus10)
        {
            _amountvalue = 0.1f;
        }
        else if (_type == ItemType.HPMaxPlus10Spec)
        {
            _amountvalue = 0.1f;
        }
        else if (_type == ItemType.HPMaxPlus5Spec)
        {
            _amountvalue = 0.05f;
        }
        else if (_type == ItemType.SpeedUp7Sec)
        {
            _amountvalue = 0.1f;
            _duringTime = 7;
        }

        else if (_type == ItemType.FullSP)
        {
            _amountvalue = 9999;
        }
        
    }

    public ItemType GetItemType()
    {
        return _type;
    }

    public float GetAmountValue()
    {
        return _amountvalue;
    }

    public string GetShowName()
    {
        return _name;
    }

    public string GetExplain()
    {
        return _explain;
    }

    public float GetDuringTime()
    {
        return _duringTime;
    }

    public int GetGold()
    {
        return _price;
    }

    public int GetImgId()
    {
        return _imgId;
    }


    public void Active(Unit unit)
    {
        if (_type == ItemType.RandomItemGet)
        {
            List<Buff.BuffType> list = new List<Buff.BuffType>();
            list.Add(Buff.BuffType.NetAttack);
            list.Add(Buff.BuffType.Trap);
            list.Add(Buff.BuffType.Transparent);
            list.Add(Buff.BuffType.Acceleration);


            // Picks one of the four buff types by index and grants it like a picked-up item.
            int idx = Chemi.Random.Range(0, list.Count);

            Buff buff = new Buff(unit, list[idx]);

            unit.EatItem(buff);
        }

        else if (_type == ItemType.HPMaxPlus10 || _type == ItemType.HPMaxPlus5Spec || _type == ItemType.HPMaxPlus10Spec)
        {
            float hpMax = unit.GetHpMax();
            // Raises max HP by a fraction of itself: 200 becomes 220 with 0.1 or 210 with 0.05.
            hpMax += hpMax * _amountvalue;

            unit.SetHpMax(hpMax);
        }

        else if (_type == ItemType.FullSP)
        {
            // Passes the 9999 amount as the SP offset.
            unit.OffsetSp(_amountvalue);
        }

        else if (_type == ItemType.DefenceDebuff)
        {
        }
        else if (_type == ItemType.DefenceTrap)
        {
        }
        else if (_type == ItemType.DefenceChange)
        {
        }
        else if (_type == ItemType.SpeedItemGet)
        {
            // Each ...ItemGet type grants one fixed buff as if it had been picked up.
            Buff buff = new Buff(unit, Buff.BuffType.Acceleration);
            unit.EatItem(buff);
        }
        else if (_type == ItemType.TrapItemGet)
        {
            Buff buff = new Buff(unit, Buff.BuffType.Trap);
            unit.EatItem(buff);
        }
        else if (_type == ItemType.NetAttackItemGet)
        {
            Buff buff = new Buff(unit, Buff.BuffType.NetAttack);
            unit.EatItem(buff);
        }
        else if (_type == ItemType.TransparentItemGet)
        {
            Buff buff = new Buff(unit, Buff.BuffType.Transparent);
            unit.EatItem(buff);
        }
        else if (_type == ItemType.SpeedUp7Sec)
        {
            // Unlike the other buffs, this one is added directly, with its amount 0.1 as parameter
            // and a 7 second duration.
            Buff buff = new Buff(unit, Buff.BuffType.TransparentFast);
            buff.m_param = _amountvalue;
            buff.m_duringTime = _duringTime;
            unit.AddBuff(buff);
        }

    }
}
