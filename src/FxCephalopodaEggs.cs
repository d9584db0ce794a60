/*
 * Switches the egg animation from "Egg0" to "Egg1" once the Cephalopoda boss has used its ultimate
 * strike twice. On battle start, it looks for the boss among the right-side units and listens to
 * its UltimateStrike event.
 */
using System.Linq;
using UnityEngine;

public class FxCephalopodaEggs : MonoBehaviour
{
    #region Inspector

    [SerializeField] Animator eggAnimator;

    #endregion


    #region Fields

    int ultsCount;

    #endregion


    #region MonoBehaviour

    void Awake()
    {
        Events.Instance.BattleStart += OnBattleStart;
        eggAnimator.Play("Egg0");
    }

    void OnDestroy()
    {
        Events.Instance.BattleStart -= OnBattleStart;
    }

    #endregion


    #region Callbacks

    void OnBattleStart(int missionId)
    {
        // If no right-side unit is that boss, nothing is subscribed and the eggs stay on "Egg0".
        var boss = GameController.Instance.UnitRegister.RightUnits.FirstOrDefault(x => x is CephalopodaBehaviour) as CephalopodaBehaviour;
        if (boss != null)
        {
            boss.UltimateStrike += Boss_UltimateStrike;
        }
    }

    void Boss_UltimateStrike()
    {
        ultsCount++;
        // From the second ultimate on, each further ultimate calls Play with "Egg1" again.
        if (ultsCount >= 2)
        {
            eggAnimator.Play("Egg1");
        }
    }

    #endregion
}
