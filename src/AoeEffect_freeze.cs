/// <summary>
/// On the first target computation only, zone-freezes each unit in the area. The freeze lasts for
/// the freeze-grenade time upgrade value of the creature type given at construction. Zombies whose
/// result was Frozen are counted, and three or more in one blast post the Freeze3Zombies
/// achievement once.
/// </summary>
public class AoeEffect_freeze : AoeEffectEvents {
    private CreatureTemplate.CreatureType creatureType;

    public AoeEffect_freeze(CreatureTemplate.CreatureType creatureType) {
        this.creatureType = creatureType;
    }

    protected override void OnTargetsUpdated(AoeObject aoe, bool firstTime) {
        base.OnTargetsUpdated(aoe, firstTime);
        if (!firstTime) {
            return;
        }

        int frozenZombies = 0;
        foreach (var target in aoe.TargetsInArea) {
            var freezeResult = GameController.Instance.FreezeManager.AddZoneFreeze(target, BattleItemUpgradeManager.Instance.GetParameterValue(creatureType, BattleItemUpgradeManager.UpgradeType.Item_FreezeGrenade_Time));
            if (freezeResult == FreezeManager.FreezeResult.Frozen && UnitsManager.IsZombie(target.CreatureType)) {
                ++frozenZombies;
            }
        }

        if (frozenZombies >= 3) {
            AchievementService.Instance.Post(Achievement.Freeze3Zombies, 1);
        }
    }
}
