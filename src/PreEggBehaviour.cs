/*
 * While resting, the unit sometimes plays a special clip and then converts itself into an egg
 * creature.
 */
using System.Collections;
using UnityEngine;

public class PreEggBehaviour : ZombieBehaviour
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
            yield return CoPlayClipOnce(clipSpecial);
            // If the unit died during the clip, the conversion is skipped.
            if (!IsDead)
            {
                ConvertTo(CreatureTemplate.CreatureType.z_egg, 8f);
            }
        }
        else
        {
            yield return base.CoRest();
        }
    }
}
