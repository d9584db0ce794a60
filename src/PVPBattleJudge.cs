/*
 * Watches unit removals in the UnitRegister during a PVP battle and raises TeamBecomeEmpty when a
 * side has no units left. The constructor subscribes, and raising the event unsubscribes, so each
 * instance reports at most one team; Dispose drops the subscription if no team emptied.
 */
using System;
using System.Linq;
using UnityEngine;

public class PVPBattleJudge:IDisposable
{
    public event Action<UnitTeam> TeamBecomeEmpty = delegate { };

    public PVPBattleJudge()
    {
        GameController.Instance.UnitRegister.UnitRemoved += OnBattleUnitRemoved;
    }

    private void OnBattleUnitRemoved(ICommonBehaviour behaviour)
    {
        var comonUnitBehaviour = behaviour as CommonUnitBehaviour;
        var isKilled = comonUnitBehaviour != null;
        // Removals that are not CommonUnitBehaviour are ignored, and so are units whose creature
        // type passes CorpseManager.IsResurrectingToHuman while not disintegrated and with
        // ResurrectCounter at zero or below.
        var isZombie = comonUnitBehaviour != null && CorpseManager.IsResurrectingToHuman(comonUnitBehaviour.CreatureType) && comonUnitBehaviour.Disintegrated == false && comonUnitBehaviour.ResurrectCounter <= 0;

        if (isKilled && !isZombie)
        {
            var isLeftTeamEmpty =
                !GameController.Instance.UnitRegister.LeftUnits.Any();
            var isRightTeamEmpty =
                !GameController.Instance.UnitRegister.RightUnits.Any();

            // When both sides are empty at once, the removed unit's team counts as the survivor
            // and the opposite team is reported empty.
            if (isLeftTeamEmpty && isRightTeamEmpty)
            {
                if (comonUnitBehaviour.Team == UnitTeam.Left)
                {
                    RaiseTeamBecomeEmpty(UnitTeam.Right);
                }
                else
                {
                    RaiseTeamBecomeEmpty(UnitTeam.Left);
                }
            }
            else if (isLeftTeamEmpty)
            {
                RaiseTeamBecomeEmpty(UnitTeam.Left);
            }
            else if (isRightTeamEmpty)
            {
                RaiseTeamBecomeEmpty(UnitTeam.Right);
            }
        }
    }

    private void RaiseTeamBecomeEmpty(UnitTeam team)
    {
        TeamBecomeEmpty(team);
        GameController.Instance.UnitRegister.UnitRemoved -= OnBattleUnitRemoved;
    }

    public void Dispose()
    {
        GameController.Instance.UnitRegister.UnitRemoved -= OnBattleUnitRemoved;
    }
}
