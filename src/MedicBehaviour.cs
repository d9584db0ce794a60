/*
 * A ranged medic that, while idle, while moving without a target or right after a target change,
 * may run a special clip that drops a medkit instead. Each of those three overrides asks
 * CheckIfSpecialIsAvailable, which rolls the template's SpecialActionProbability. It refuses if
 * any registered medkit is already within HealRadius, and otherwise it needs at least one living,
 * injured teammate in range. The clip's event calls SpecialEvent, which spawns the medkit through
 * the team's spawner in PvP or through HumanSpawner otherwise.
 */
using System.Collections;
using UnityEngine;
using System.Linq;

public class MedicBehaviour : HumanRangeBehaviour
{
    private const float HealRadius = 105;
    /// <summary>
    /// The squared radius (11025) lets range checks compare sqrMagnitude and avoid square roots.
    /// </summary>
    private const float HealRadiusSqr = HealRadius * HealRadius;
    private int clipSpecial;

    protected override int ClipSpecial
    {
        // Caches the base clip on first read. The value 0 means not yet fetched, so a base value
        // of 0 is fetched again on every access.
        get { return clipSpecial == 0 ? clipSpecial = base.ClipSpecial : clipSpecial; }
    }

    protected override IEnumerator CoWaitAfterTargetChangedPart1(ICommonBehaviour newTarget, int clipIdle)
    {
        return CheckIfSpecialIsAvailable() ? CoSpecial() : base.CoWaitAfterTargetChangedPart1(newTarget, clipIdle);
    }

    private bool CheckIfSpecialIsAvailable()
    {
        // Fails loudly when a unit is set to use the special but has no clip for it.
        if (Creature.Template.SpecialActionProbability > 0 && ClipSpecial == 0)
        {
            throw new System.Exception("Special clip is missing for unit " + CreatureType);
        }
        // Random.Range with int bounds excludes 100, so the roll is 0 to 99. A probability of 30
        // passes on 30 of the 100 values, 0 never passes and 100 always passes.
        bool doSpecial = Random.Range(0, 100) < Creature.Template.SpecialActionProbability;
        if (!doSpecial)
        {
            return false;
        }

        // Null entries are skipped, and any medkit within range blocks a new drop, so medkits are
        // not placed on top of each other.
        foreach (var medkit in GameController.Instance.UnitRegister.Medkits)
        {
            if (medkit != null)
            {
                // Distance is measured on the ground plane (X and Z), ignoring height.
                Vector2 delta = XZ - medkit.XZ;
                if (delta.sqrMagnitude <= HealRadiusSqr)
                {
                    return false;
                }
            }
        }
        var units = GameController.Instance.UnitRegister.GetUnits(Team);
        // Any stops at the first healable unit and returns false for an empty team.
        return units.Any(u => CanHealUnit(u));
    }

    private bool CanHealUnit(ICommonBehaviour behaviour)
    {
        // Behaviours that are not CommonUnitBehaviour, dead units and full-health units are never
        // counted.
        CommonUnitBehaviour unitBehaviour = behaviour as CommonUnitBehaviour;
        if (unitBehaviour == null || unitBehaviour.IsDead)
        {
            return false;
        }
        if (unitBehaviour.Creature.HealthPoints.IsMax)
        {
            return false;
        }
        Vector2 delta = XZ - unitBehaviour.XZ;
        // The medic itself is not excluded, so an injured medic with no one else nearby still
        // qualifies at distance 0.
        return delta.sqrMagnitude <= HealRadiusSqr;
    }

    private IEnumerator CoSpecial()
    {
        return CoPlayClipOnce(ClipSpecial, SpecialEvent);
    }

    protected override IEnumerator CoIdleForOneFixedUpdate()
    {
        return CheckIfSpecialIsAvailable() ? CoSpecial() : base.CoIdleForOneFixedUpdate();
    }

    protected override IEnumerator CoMoveWithoutTarget()
    {
        return CheckIfSpecialIsAvailable() ? CoSpecial() : base.CoMoveWithoutTarget();
    }

    private void SpecialEvent()
    {
        // The medkit lands 40 units along the facing direction and 3 units along Z.
        Vector3 medkitShift = new Vector3(40 * Targeter.MoveDirectionX, 0, 3);
        if (GameController.Settings.Mode == GameController.Mode.PvP)
        {
            if (Team == UnitTeam.Left)
            {
                // The spawner is cast through object to ZombieSpawner, and the cast throws
                // InvalidCastException if the team's spawner is another type.
                ZombieSpawner spawner = (ZombieSpawner)(object)GameController.Instance.LeftTeam.Spawner;
                spawner.SpawnAction(CreatureTemplate.CreatureType.item_medkit, XYZ + medkitShift, true);
            }
            else
            {
                ZombieSpawner spawner = (ZombieSpawner)(object)GameController.Instance.RightTeam.Spawner;
                spawner.SpawnAction(CreatureTemplate.CreatureType.item_medkit, XYZ + medkitShift, true);
            }
        }
        else
        {
            HumanSpawner humanSpawner = HumanSpawner.Instance;
            humanSpawner.SpawnAction(CreatureTemplate.CreatureType.item_medkit, XYZ + medkitShift, true);
        }
    }

    protected override void OnDrawGizmos()
    {
        base.OnDrawGizmos();
        // The yellow cross shows the heal radius along X and Z, and the red line marks 20 units
        // either side along Z.
        Gizmos.color = Color.yellow;
        Vector3 vecRadiusX = new Vector3(HealRadius, 0, 0);
        Vector3 vecRadiusZ = new Vector3(0, 0, HealRadius);
        Gizmos.DrawLine(XYZ - vecRadiusX, XYZ + vecRadiusX);
        Gizmos.DrawLine(XYZ - vecRadiusZ, XYZ + vecRadiusZ);
        Gizmos.color = Color.red;
        Vector3 targeterSize = new Vector3(0, 0, 20);
        Gizmos.DrawLine(XYZ - targeterSize, XYZ + targeterSize);
    }
}
