/*
 * Repeatedly spawns one creature type from the road at a fixed interval, configured by a two-part
 * "creature delay" text string. Init parses the string and starts the loop only after parsing
 * succeeds. Malformed input throws instead of being skipped.
 */
using System.Collections;
using System.Globalization;
using UnityEngine;

public class SkeletonSpawner : MonoBehaviour
{
    private float delayBetweenSpawn;
    private CreatureTemplate.CreatureType creature;
    private bool parseSuccess;

    public void Init(string info)
    {
        Parse(info);
        if (parseSuccess) StartCoroutine(CoMain());
    }

    private void Parse(string info)
    {
        parseSuccess = false;
        // Splitting on spaces with empty entries removed tolerates extra spaces, but exactly two
        // tokens must remain.
        var split = info.Split(new[] {' '}, System.StringSplitOptions.RemoveEmptyEntries);
        if (split.Length != 2)
            throw new System.InvalidOperationException("Incorrect length of spawner info from config: " + info);

        var creatureStr = split[0];
        var delayStr = split[1];

        if (!CreatureTemplate.ParseUnit(creatureStr, out creature))
            throw new System.InvalidOperationException(string.Format("Can not parse {0} as creature", creatureStr));

        // Parses with the invariant culture, so the decimal separator is always a dot.
        if (!float.TryParse(delayStr, NumberStyles.Float, CultureInfo.InvariantCulture, out delayBetweenSpawn))
        {
            throw new System.InvalidOperationException(
                string.Format("Failed to parse {0} as spawner delay time. Info: {1}", delayStr, info));
        }

        parseSuccess = true;
    }

    private IEnumerator CoMain()
    {
        while (true)
        {
            // With a delay of 2.5 at fixedTime 10, the spawn happens on the first fixed step at or
            // after 12.5. A delay of 0 or less still waits one fixed step, so at most one spawn
            // happens per step.
            var nextUpdateTime = Time.fixedTime + delayBetweenSpawn;
            do
            {
                yield return WaitFor.FixedUpdate;
            } while (Time.fixedTime < nextUpdateTime);

            GameController.Instance.ZombieSpawner.SpawnFromRoad(creature);
        }
    }
}
