/*
 * Resting sometimes plays a special clip. Because the pre-attack action is replaced by a rest, the
 * unit either rests or plays that clip before it attacks.
 */
using System.Collections;
using UnityEngine;

public class PukeBehaviour : ZombieBehaviour
{
    int clipSpecial;

    protected override void CustomZombieInit()
    {
        base.CustomZombieInit();
        clipSpecial = ClipSpecial;
    }

    protected override IEnumerator CoRest()
    {
        if (Random.Range(0, 100) < Creature.Template.SpecialActionProbability)
        {
            return CoPlayClipOnce(clipSpecial);
        }

        return base.CoRest();
    }

    protected override IEnumerator CoDoActionBeforeAttack(int clipWait)
    {
        return CoRest();
    }
}
