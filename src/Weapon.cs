using System.Linq;
using UnityEngine;

using Newtonsoft.Json;

/// <summary>
/// Stats for one weapon. Setting Name derives Type, and setting Type re-derives Damage.Type, so
/// those two are never set by hand.
/// </summary>
public class Weapon
{
    public enum WeaponType
    {
        None = 0,
        Pistol,
        Shotgun,
        Uzi,
        Smoker,
        Rifle,
        Spas,
        Flamethrower,
        Mp5,
        AK47,
        Turret,
        Taser,
        Silencer
    }

    private static readonly Weapon.WeaponType[] visibleBulletWeapons = new[]
    {
        WeaponType.Shotgun, WeaponType.Smoker, WeaponType.Spas,
    };

    private string name;
    private WeaponType weaponType;

    public Weapon()
    {
        // Runs before Damage is assigned, so UpdateDamageType returns early here; the Damage below
        // takes its Range type only on the next Name set.
        Name = string.Empty;
        this.Damage = new Damage(DamageType.Melee, 0, 0f);
        this.Cage = new AmmoCage(0);
        this.WeaponNoise = 100;
        this.FriendlyFireChance = 100;
        this.ShootAngle = 178f;
    }

    public string Name {
        get {
            return this.name;
        }
        set {
            this.name = value;
            // Null or empty names map to None; any other name must match a WeaponType member
            // exactly, or Enum.Parse throws.
            if (string.IsNullOrEmpty(value))
                this.Type = WeaponType.None;
            else
                this.Type = GetTypeFromString(value);
        }
    }

    public WeaponType Type {
        get { return this.weaponType; }
        private set {
            this.weaponType = value;
            // Keeps Damage.Type in step with the weapon kind whenever the type changes.
            UpdateDamageType();
        }
    }

    public Damage Damage { get; set; }
    public AmmoCage Cage { get; set; }
    public float ShootAngle { get; set; }
    public int Charges { get; set; }
    public int NeedAmmoToShoot { get; set; }

    /// <summary>
    /// Скорость полета пули.
    /// </summary>
    public float BulletSpeed { get; set; }

    /// <summary>
    /// Максимальная дистанция полета пули.
    /// Пуля может задеть врага, чей коллайдер пересек луч, вне зависимости от
    /// расстояния до врага.
    /// </summary>
    public float BulletMaxDist { get; set; }

    /// <summary>
    /// Уровень который получает юнит, делающий выстрел.
    /// </summary>
    public int WeaponNoise { get; set; }

    /// <summary>
    /// Распространение зоны затрагиваемых юнитов при выстреле.
    /// </summary>
    public float RangeRadius {
        get;
        set;
    }
    /// <summary>
    /// Смещение спавна пули по оси Ox.
    /// </summary>
    public float OffsetX { get; set; }

    /// <summary>
    /// Шанс 1..100 удар по любому прилежащему союзнику, если юнит сделавший
    /// выстрел находился не далее значения FriendlyFireMinDist.
    /// При совпадении первых двух условий, ограничений нет, чтобы ранить
    /// союзника, если он находится в направлении выстрела (в зоне действия AoE).
    /// </summary>
    public int FriendlyFireChance { get; set; }

    /// <summary>
    /// Максимальная дистанция до союзника, чтобы вступил в силу приведенный выше
    /// FriendlyFireChance.
    /// </summary>
    public int FriendlyFireMinDist { get; set; }

    public bool BulletsVisible {
        get {
            return visibleBulletWeapons.Contains(this.Type);
        }
    }

    public static WeaponType GetTypeFromString(string s)
    {
        // Case-sensitive and throws ArgumentException on unknown text; a numeric string parses
        // even when no member has that value.
        return (WeaponType)System.Enum.Parse(typeof(WeaponType), s);
    }

    public void UpdateDamageType()
    {
        if (this.Damage == null)
            return;
        // Every weapon deals Range damage except Flamethrower, which deals Fire.
        var type = DamageType.Range;
        switch (this.Type) {
            case Weapon.WeaponType.Flamethrower:
                type = DamageType.Fire;
                break;
        }
        this.Damage.Type = type;
    }

    public void CheckSandstormDebuff()
    {
        if (this.weaponType == WeaponType.Flamethrower &&
                GameController.Instance.Weather != null &&
                GameController.Instance.Weather.SandEffect.IsEnabled) {
            // Halves in place, so each call shrinks the radius again: 40 becomes 20, then 10.
            this.RangeRadius *= 0.5f;
        }
    }

    public Weapon Clone()
    {
        var w = new Weapon();
        // Name goes first because it resets Type and therefore the damage type; the cloned Damage
        // assigned next keeps its own type.
        w.Name = this.Name;
        // Damage and Cage are cloned so the copy never shares mutable state with this weapon.
        w.Damage = this.Damage.Clone();
        w.Cage = this.Cage.Clone();
        w.Charges = this.Charges;
        w.NeedAmmoToShoot = this.NeedAmmoToShoot;
        w.BulletSpeed = this.BulletSpeed;
        w.BulletMaxDist = this.BulletMaxDist;
        w.WeaponNoise = this.WeaponNoise;
        w.RangeRadius = this.RangeRadius;
        w.OffsetX = this.OffsetX;
        w.FriendlyFireChance = this.FriendlyFireChance;
        w.FriendlyFireMinDist = this.FriendlyFireMinDist;
        w.ShootAngle = this.ShootAngle;

        return w;
    }
}
