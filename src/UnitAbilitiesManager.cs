using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The abilities units have, shown on their cards and used in battle. Shield is had by every unit
/// with its own shield points (CreatureTemplate.MaxShield); the other abilities are given per unit
/// type in unitAbilities, which lists none since the game's data names no unit for them.
/// </summary>
public class UnitAbilitiesManager
{
    public enum AbilityId
    {
        Shield,
        HeadStart,
        SilentKill,
    }

    /// <summary>
    /// The kind of an ability; its icon's pressed look is chosen by it.
    /// </summary>
    public enum AbilityType
    {
        Defence,
        Tactic,
    }

    public class Ability
    {
        public Ability(AbilityId id, AbilityType type)
        {
            Id = id;
            Type = type;
        }

        public AbilityId Id { get; private set; }
        public AbilityType Type { get; private set; }

        public override bool Equals(object obj)
        {
            var other = obj as Ability;
            return other != null && other.Id == Id;
        }

        public override int GetHashCode()
        {
            return (int)Id;
        }
    }

    private static readonly UnitAbilitiesManager instance = new UnitAbilitiesManager();

    private readonly Dictionary<AbilityId, Ability> abilities = new Dictionary<AbilityId, Ability>
    {
        { AbilityId.Shield, new Ability(AbilityId.Shield, AbilityType.Defence) },
        { AbilityId.HeadStart, new Ability(AbilityId.HeadStart, AbilityType.Tactic) },
        { AbilityId.SilentKill, new Ability(AbilityId.SilentKill, AbilityType.Tactic) },
    };

    private readonly Dictionary<CreatureTemplate.CreatureType, AbilityId[]> unitAbilities =
        new Dictionary<CreatureTemplate.CreatureType, AbilityId[]>();

    public static UnitAbilitiesManager Instance
    {
        get { return instance; }
    }

    public IEnumerable<Ability> GetAbilitiesForUnit(CreatureTemplate template)
    {
        var result = new List<Ability>();
        if (template == null)
        {
            return result;
        }

        if (template.MaxShield > 0)
        {
            result.Add(abilities[AbilityId.Shield]);
        }

        AbilityId[] ids;
        if (unitAbilities.TryGetValue(template.UnitId, out ids))
        {
            foreach (var id in ids)
            {
                if (!result.Contains(abilities[id]))
                {
                    result.Add(abilities[id]);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// The abilities every unit the bundle unlocks has.
    /// </summary>
    public Ability[] GetAbilitiesForBundle(Shop.ShopBundleType bundle)
    {
        IEnumerable<Ability> shared = null;
        foreach (var unit in Shop.Instance.GetUnitsUnlockingByShopBundle(bundle))
        {
            var unitList = GetAbilitiesForUnit(UnitsManager.Instance.GetCreature(unit));
            shared = shared == null ? unitList : shared.Intersect(unitList);
        }

        return shared == null ? new Ability[0] : shared.ToArray();
    }

    public string GetDescription(AbilityId id)
    {
        return LocalizationManager.Instance.Get("unit.ability." + id.ToString().ToLowerInvariant());
    }
}
