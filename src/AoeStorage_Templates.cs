/*
 * Load fills the templates dictionary, one AoeTemplate per Aoe.Template, through Add, which gives
 * each template its size, life time and shared timing options and attaches effect objects made by
 * the small factory methods. Spawn then looks a template up, makes a new GameObject carrying an
 * AoeObject, places it and hands it the template. Load must run before Spawn, or Spawn throws for
 * every kind. The visualPrefabs list is read only while Load runs, so a prefab changed later
 * reaches no template until Load is called again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The AoE zone kinds of the battle (Aoe.Template) and the spawning of their zones. Each kind is
/// built from the effects its Aoe.Effect names give (DamageOnce_*, Igniter_*, ZoneFireDamage_*,
/// Spawner_*, Freeze_*, and Visual_* prefabs set on this object). The sizes, times and damages
/// are plain values: nothing in the callers gives them; fire zones burn for
/// FireManager.DefaultZoneBurningTime.
/// </summary>
public class AoeStorage_Templates : MonoBehaviour
{
    /// <summary>
    /// One inspector row linking a visual effect name to the prefab that shows it.
    /// </summary>
    [Serializable]
    public class VisualPrefab
    {
        public Aoe.Effect Effect;
        public GameObject Prefab;
    }

    /// <summary>
    /// Visual uses the first row whose Effect matches; an effect with no row gets a null prefab.
    /// </summary>
    [SerializeField] private List<VisualPrefab> visualPrefabs = new List<VisualPrefab>();

    /// <summary>
    /// Keyed by kind; Add replaces an existing entry for the same kind instead of throwing.
    /// </summary>
    private readonly Dictionary<Aoe.Template, AoeTemplate> templates = new Dictionary<Aoe.Template, AoeTemplate>();

    /// <summary>
    /// Builds every template; fire zones report to the given tracker.
    /// </summary>
    public void Load(IFireZonesTracker fireZonesTracker)
    {
        // Calling Load again rebuilds every template with new effect objects and the given
        // tracker, so zones spawned afterwards use the new ones.
        templates.Clear();
        // Serves as both the zone and the visual life time of the barrel and molotov zones.
        var fire = TimeSpan.FromSeconds(FireManager.DefaultZoneBurningTime);

        Add(Aoe.Template.RedBarrelExplosion, new Vector2(60, 20), fire,
            DamageOnce(50, DamageType.Explosion),
            Igniter(CreatureTemplate.CreatureType.item_red_barrel, 2),
            ZoneFire(fireZonesTracker, CreatureTemplate.CreatureType.item_red_barrel, 2),
            Visual(Aoe.Effect.Visual_FireZoneMedium), Visual(Aoe.Effect.Visual_DustExplosion));

        // Same shape and visuals as the full barrel, with the hit halved from 50 to 25 and igniter
        // and fire damage from 2 to 1.
        Add(Aoe.Template.RedBarrelExplosionZeroLvl, new Vector2(60, 20), fire,
            DamageOnce(25, DamageType.Explosion),
            Igniter(CreatureTemplate.CreatureType.item_red_barrel, 1),
            ZoneFire(fireZonesTracker, CreatureTemplate.CreatureType.item_red_barrel, 1),
            Visual(Aoe.Effect.Visual_FireZoneMedium), Visual(Aoe.Effect.Visual_DustExplosion));

        Add(Aoe.Template.MolotovExplosion, new Vector2(50, 20), fire,
            Igniter(CreatureTemplate.CreatureType.item_molotov, 2),
            ZoneFire(fireZonesTracker, CreatureTemplate.CreatureType.item_molotov, 2),
            Visual(Aoe.Effect.Visual_FireZoneMedium));

        Add(Aoe.Template.SmallFireExplosion, new Vector2(30, 15), TimeSpan.FromSeconds(3),
            DamageOnce(15, DamageType.Fire),
            Igniter(CreatureTemplate.CreatureType.None, 1),
            ZoneFire(fireZonesTracker, CreatureTemplate.CreatureType.None, 1),
            Visual(Aoe.Effect.Visual_FireZoneSmall), Visual(Aoe.Effect.Visual_SmallExplosionAnimation));

        // These one-second zones only hurt on the spot and show a visual; they set nothing on
        // fire.
        Add(Aoe.Template.FirefighterExplosion, new Vector2(30, 15), TimeSpan.FromSeconds(1),
            DamageOnce(20, DamageType.Explosion),
            Visual(Aoe.Effect.Visual_SmallExplosionAnimation));

        Add(Aoe.Template.GrenaderGrenadeExplosion, new Vector2(40, 20), TimeSpan.FromSeconds(1),
            DamageOnce(30, DamageType.Explosion),
            Visual(Aoe.Effect.Visual_SmallExplosionAnimation), Visual(Aoe.Effect.Visual_RoadCrack));

        // Built with the same values as the grenader's zone but as a separate template with its
        // own effect objects.
        Add(Aoe.Template.RageEventGrenadeExplosion, new Vector2(40, 20), TimeSpan.FromSeconds(1),
            DamageOnce(30, DamageType.Explosion),
            Visual(Aoe.Effect.Visual_SmallExplosionAnimation), Visual(Aoe.Effect.Visual_RoadCrack));

        Add(Aoe.Template.SimpleDust, new Vector2(20, 10), TimeSpan.FromSeconds(1),
            Visual(Aoe.Effect.Visual_DustExplosion));

        // The necromancer's zone lives as long as its owner (life time 0) and scans nothing; each
        // Spawn event raises skeletons inside it.
        var necromancer = Add(Aoe.Template.NecromancerZone, new Vector2(40, 15), TimeSpan.Zero,
            Spawner(CreatureTemplate.CreatureType.z_skeleton, 1),
            Visual(Aoe.Effect.Visual_RoadCrack));
        // Add never sets TrackingUnits, so only this template has it set here; the others read
        // their default.
        necromancer.Options.Set(Aoe.TemplateOption.TrackingUnits, false);

        // The freeze effect gets no options here, so every option it reads falls back to its own
        // default.
        Add(Aoe.Template.Freeze, new Vector2(60, 25), TimeSpan.FromSeconds(2),
            new AoeEffect_freeze(CreatureTemplate.CreatureType.item_nitrogen),
            Visual(Aoe.Effect.Visual_SnowRoad), Visual(Aoe.Effect.Visual_Snow));
    }

    /// <summary>
    /// A new zone of the kind at the position, under the battle's effects.
    /// </summary>
    public AoeObject Spawn(Aoe.Template template, Vector3 position)
    {
        AoeTemplate aoeTemplate;
        // Also reached for every kind when Load has not run.
        if (!templates.TryGetValue(template, out aoeTemplate))
        {
            throw new ArgumentException("Unknown AoE template: " + template);
        }

        var zone = new GameObject("Aoe_" + template).AddComponent<AoeObject>();
        // Without a GameController or its EffectsParent the zone stays at the scene root.
        if (GameController.Instance != null && GameController.Instance.EffectsParent != null)
        {
            zone.transform.SetParent(GameController.Instance.EffectsParent, false);
        }
        // Set in world space after parenting, so the zone ends exactly at position whatever its
        // parent.
        zone.transform.position = position;
        // The visual effect places its prefab at the zone's transform when it initialises, so the
        // position is set first.
        zone.Init(aoeTemplate);
        return zone;
    }

    private AoeTemplate Add(Aoe.Template id, Vector2 halfSize, TimeSpan lifeTime, params AoeEffectEvents[] effects)
    {
        var template = new AoeTemplate(id);
        // Set returns the same options object, which lets the calls chain; the visual life time
        // copies the life time, so the necromancer's is zero too.
        template.Options
            .Set(Aoe.TemplateOption.HalfSize, halfSize)
            .Set(Aoe.TemplateOption.LifeTime, lifeTime)
            .Set(Aoe.TemplateOption.TargetsUpdateDelay, 1f)
            .Set(Aoe.TemplateOption.VisualLifeTime, lifeTime)
            .Set(Aoe.TemplateOption.VisualFadeTime, TimeSpan.FromSeconds(1));
        // Effects are added in argument order, e.g. damage, igniter, zone fire, then visuals for
        // the red barrel.
        foreach (var effect in effects)
        {
            template.AddEffect(effect);
        }
        templates[id] = template;
        return template;
    }

    private static AoeEffectEvents DamageOnce(int damage, DamageType damageType)
    {
        var effect = new AoeEffect_damageOnce();
        effect.Options.Set(Aoe.EffectOption.Damage, damage).Set(Aoe.EffectOption.DamageType, damageType);
        // Zones hurt units only, not the bus or barricades.
        effect.Options.Set(Aoe.EffectOption.IgnoringTypes, new[] { UnitType.Base });
        return effect;
    }

    private static AoeEffectEvents Igniter(CreatureTemplate.CreatureType creature, int damage)
    {
        var effect = new AoeEffect_igniter(creature);
        // Only the igniter gets an interval here; the zone-fire effect gets damage alone.
        effect.Options.Set(Aoe.EffectOption.Damage, damage).Set(Aoe.EffectOption.Interval, FireManager.DefaultInterval);
        return effect;
    }

    private static AoeEffectEvents ZoneFire(IFireZonesTracker tracker, CreatureTemplate.CreatureType creature, int damage)
    {
        var effect = new AoeEffect_zoneFireDamage(tracker, creature);
        effect.Options.Set(Aoe.EffectOption.Damage, damage);
        return effect;
    }

    private static AoeEffectEvents Spawner(CreatureTemplate.CreatureType creature, int count)
    {
        var effect = new AoeEffect_spawner();
        effect.Options.Set(Aoe.EffectOption.Creature, creature).Set(Aoe.EffectOption.Count, count);
        return effect;
    }

    private AoeEffectEvents Visual(Aoe.Effect effect)
    {
        var entry = visualPrefabs.Find(v => v.Effect == effect);
        // A null prefab is kept on purpose: OnInit then returns without spawning anything.
        return new AoeEffect_visual(effect, entry == null ? null : entry.Prefab);
    }

    /// <summary>
    /// Shows a zone: the prefab is spawned at the zone and its IAoeEffectSubscriber parts are told
    /// which zone they show. An effect without a prefab shows nothing.
    /// </summary>
    private class AoeEffect_visual : AoeEffectEvents
    {
        private readonly GameObject prefab;

        public AoeEffect_visual(Aoe.Effect effect, GameObject prefab)
        {
            Effect = effect;
            this.prefab = prefab;
        }

        public Aoe.Effect Effect { get; private set; }

        protected override void OnInit(AoeObject aoe)
        {
            base.OnInit(aoe);
            if (prefab == null)
            {
                return;
            }

            // The visual is created without a parent, so it does not follow the zone's transform.
            var visual = Instantiate(prefab, aoe.transform.position, Quaternion.identity);
            // By Unity's default this covers the root and active children only; inactive parts are
            // not told the zone.
            foreach (var part in visual.GetComponentsInChildren<MonoBehaviour>())
            {
                var subscriber = part as IAoeEffectSubscriber;
                if (subscriber != null)
                {
                    subscriber.AoeSubscribe(aoe);
                }
            }
        }
    }
}
