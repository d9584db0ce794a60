/*
 * Reads per-type special settings (action time, damage and damage to base) from config and tracks
 * whether a special is active in battle. LoadItems needs ClearLoadedItems to run first, because
 * specials starts null and only ClearLoadedItems creates it. ActivateSpecial sets the active flag
 * and raises SpecialActivated with the type and battle point. DeactivateSpecial and InitForBattle
 * both clear the flag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class XRayManager : CommonReader
{
    private Dictionary<SpecialsType, SpecialsInfo> specials;

    private bool isSpecialActive;

    /// <summary>
    /// Starting with an empty delegate lets ActivateSpecial raise the event without a null check.
    /// </summary>
    public event Action<SpecialsType, Vector3> SpecialActivated = delegate { };

    private XRayManager()
        : base("special_")
    {
    }

    private static XRayManager instance = new XRayManager();

    public static XRayManager Instance
    {
        get { return instance; }
    }

    public Dictionary<SpecialsType, SpecialsInfo> Specials { get { return specials; } }

    public bool IsSpecialActive
    {
        get
        {
            return isSpecialActive;
        }
    }

    public override void ClearLoadedItems()
    {
        specials = new Dictionary<SpecialsType, SpecialsInfo>();
    }

    public override bool LoadItems(Dictionary<string, object> dict)
    {
        foreach (SpecialsType type in Enum.GetValues(typeof(SpecialsType)))
        {
            // The key is the item prefix followed by the lower-case type name, so Minigun reads
            // "minigun". Types with no entry are skipped. An entry that is present must hold
            // ActionTime, Damage and BaseDamage.
            var itemParams = GetValues(dict, ItemPrefix + type.ToString().ToLowerInvariant());
            if (itemParams == null)
                continue;
            var time = Convert.ToSingle(itemParams["ActionTime"]);
            var damage = Convert.ToInt32(itemParams["Damage"]);
            var damageBase = Convert.ToInt32(itemParams["BaseDamage"]);
            var info = new SpecialsInfo(time, damage, damageBase);
            // Dictionary.Add throws on a repeated key, so a second LoadItems without
            // ClearLoadedItems in between fails on the first type it adds again.
            specials.Add(type, info);
        }
        return true;
    }

    public class SpecialsInfo
    {
        public SpecialsInfo(float actionTime, int damage, int damageToBase)
        {
            this.ActionTime = actionTime;
            this.Damage = damage;
            this.DamageToBase = damageToBase;
        }

        public float ActionTime { get; private set; }

        public int Damage { get; private set; }

        public int DamageToBase { get; private set; }
    }



    public enum SpecialsType
    {
        Default,
        Minigun,
        Grenade
    }


    public void ActivateSpecial(SpecialsType type, Vector3 battlePoint)
    {
        isSpecialActive = true;
        SpecialActivated(type, battlePoint);
    }

    public void DeactivateSpecial()
    {
        isSpecialActive = false;
    }

    public void InitForBattle()
    {
        isSpecialActive = false;
    }

}
