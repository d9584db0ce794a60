/// <summary>
/// Groups the enum keys that the area-effect code shares. Template and Effect pick a preset area
/// and the behaviours attached to it. TemplateOption and EffectOption are keys that effects look up
/// through TryGetOption, with a fallback default. Event names signals raised on an area, and the
/// spawner reacts only to Spawn. Each enum starts with None, so a default-initialised field of any
/// of these types holds None.
/// </summary>
public class Aoe {
    public enum Template {
        None,
        RedBarrelExplosion,
        MolotovExplosion,
        SmallFireExplosion,
        NecromancerZone,
        FirefighterExplosion,
        SimpleDust,
        Freeze,
        GrenaderGrenadeExplosion,
        RedBarrelExplosionZeroLvl,
        RageEventGrenadeExplosion,
    }

    public enum TemplateOption {
        None,
        HalfSize,
        LifeTime,
        TargetsUpdateDelay,
        TrackingUnits,
        VisualLifeTime,
        VisualFadeTime,
    }

    public enum Effect {
        None,
        Igniter_RedBarrel,
        Visual_FireZoneMedium,
        Visual_FireZoneSmall,
        Igniter_Molotov,
        DamageOnce_RedBarrel,
        DamageOnce_SmallExplosion,
        Igniter_SmallExplosion,
        Visual_DustExplosion,
        Visual_RoadCrack,
        Visual_SmallExplosionAnimation,
        Spawner_Necromancer,
        DamageOnce_FirefighterExplosion,
        ZoneFireDamage_Molotov,
        ZoneFireDamage_RedBarrel,
        ZoneFireDamage_SmallExplosion,
        Visual_SnowRoad,
        Freeze_Nitrogen,
        Visual_Snow,
        DamageOnce_GrenaderGrenade,
        DamageOnce_RedBarrelZeroLvl,
        Igniter_RedBarrelZeroLvl,
        ZoneFireDamage_RedBarrelZeroLvl,
        DamageOnce_EventGrenade,
    }

    public enum EffectOption {
        None,
        Damage,
        Interval,
        DamageType,
        IgnoringTypes,
        Creature,
        Count
    }

    public enum Event {
        None,
        Spawn,
    }
}
