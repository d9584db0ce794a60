/// <summary>
/// Registers its area with the fire-zone tracker at init and removes it on destroy. On every target
/// refresh, not just the first, it applies one fire hit to each unit inside, using the Damage
/// option with a default of 1. When the constructor's creature type is the molotov item, each hit
/// that landed on an undead unit is counted. A nonzero total is posted to the KillUndeadMolotov
/// achievement.
/// </summary>
public class AoeEffect_zoneFireDamage : AoeEffectEvents {
    private IFireZonesTracker fireZoneTracker;
    private CreatureTemplate.CreatureType creatureType;

    public AoeEffect_zoneFireDamage(IFireZonesTracker fireZoneTracker, CreatureTemplate.CreatureType creatureType) {
        this.fireZoneTracker = fireZoneTracker;
        this.creatureType = creatureType;
    }

    protected override void OnInit(AoeObject aoe) {
        base.OnInit(aoe);
        fireZoneTracker.Track(aoe);
    }

    protected override void OnDestroy(AoeObject aoe) {
        fireZoneTracker.Untrack(aoe);
        base.OnDestroy(aoe);
    }

    protected override void OnTargetsUpdated(AoeObject aoe, bool firstTime) {
        base.OnTargetsUpdated(aoe, firstTime);
        var targets = aoe.TargetsInArea;
        int damage;
        Options.TryGetOption(Aoe.EffectOption.Damage, out damage, 1, true);
        int killedUndeadCounter = 0;
        foreach (var t in targets) {
            bool gotDamage = GameController.Instance.FireManager.MakeDamageOnce(t, damage);
            if (gotDamage && creatureType == CreatureTemplate.CreatureType.item_molotov &&
                CorpseManager.IsUndead(t.CreatureType)) {
                ++killedUndeadCounter;
            }
        }
        if (killedUndeadCounter > 0) {
            AchievementService.Instance.Post(Achievement.KillUndeadMolotov, killedUndeadCounter);
        }
    }
}
