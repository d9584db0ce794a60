/*
 * On a Spawn event, places Count creatures of the configured type at random road points within the
 * area's left–right and front–back bounds; any other event is ignored.
 */
using System;
using UnityEngine;

public class AoeEffect_spawner : AoeEffectEvents {
    protected override void OnEventRaised(AoeObject aoe, Aoe.Event eventType) {
        if (eventType != Aoe.Event.Spawn) {
            return;
        }
        CreatureTemplate.CreatureType creatureType;
        Options.TryGetOption(Aoe.EffectOption.Creature, out creatureType, CreatureTemplate.CreatureType.None, true);
        int count;
        // Count defaults to 0, so an effect without that option spawns nothing, and a missing
        // Creature option falls back to None.
        Options.TryGetOption(Aoe.EffectOption.Count, out count, 0, true);
        Vector2 halfSize;
        aoe.Template.Options.TryGetOption(Aoe.TemplateOption.HalfSize, out halfSize, Vector2.zero, true);
        // Each creature gets its own independent random x and z, so several spawns can land close
        // together.
        for (int i = 0; i < count; ++i) {
            var xPos = UnityEngine.Random.Range(aoe.Left, aoe.Right);
            var zPos = UnityEngine.Random.Range(aoe.Front, aoe.Back);
            GameController.Instance.ZombieSpawner.SpawnUnitOnRoad(creatureType, xPos, zPos);
        }
    }
}
