/*
 * Holds per-creature sprite offsets as hard-coded switch tables. GetFootOffsetY maps a creature
 * type to X, Y and Z offsets. It starts from Y 2 and X, Z 0, overrides them per case, and throws
 * for human, zombie or bandit types that have no case. GetSpawnBarOffset calls it first, picks its
 * own per-type base offset and returns that base plus a fixed 2 minus the foot Y. No state is
 * kept; both methods are lookups apart from the UnitsManager classification calls.
 */
using System;

public static class CreaturesOffsets
{
    /// <summary>
    /// The egg and pre-egg Y offsets are public constants rather than inline literals;
    /// GetFootOffsetY returns them for z_egg and z_preEgg.
    /// </summary>
    public const float EggOffsetY = 8f;
    public const float PreEggOffsetY = 4f;

    /// <summary>
    /// Despite the name, all three offsets are written through out parameters, so callers that need
    /// only Y still receive X and Z. Every case sets Y, and only z_boss and z_cephalopoda move X or
    /// Z away from zero.
    /// </summary>
    public static void GetFootOffsetY(CreatureTemplate.CreatureType creatureType, out float offsetX, out float offsetY, out float offsetZ)
    {
        // The defaults are assigned before the switch so every out parameter is definitely
        // assigned on every path; cases that set only offsetY keep X = 0 and Z = 0.
        offsetY = 2f;
        offsetZ = 0f;
        offsetX = 0f;

        switch (creatureType)
        {
            // Cases whose value equals the default 2 still matter. Without a case the type falls
            // to the default branch, which throws when UnitsManager classifies it as a zombie,
            // human person or bandit.
            case CreatureTemplate.CreatureType.z_naked:
            case CreatureTemplate.CreatureType.z_nakedRun:
                offsetY = 2f;
                break;
            // A lower foot Y raises the GetSpawnBarOffset result by the same amount: z_puke, with
            // Y 1 and no spawn-bar case, gives 51 + 2 - 1 = 52.
            case CreatureTemplate.CreatureType.z_puke:
                offsetY = 1f;
                break;
            case CreatureTemplate.CreatureType.z_cop:
            case CreatureTemplate.CreatureType.z_boomer:
                offsetY = 2f;
                break;
            // z_hunter and z_witch have no case in GetSpawnBarOffset, so they use its 51 default
            // there: 51 + 2 - 1 = 52.
            case CreatureTemplate.CreatureType.z_hunter:
            case CreatureTemplate.CreatureType.z_builder:
            case CreatureTemplate.CreatureType.z_witch:
                offsetY = 1f;
                break;
            case CreatureTemplate.CreatureType.z_skeleton:
                offsetY = 2f;
                break;
            case CreatureTemplate.CreatureType.z_smoker:
            case CreatureTemplate.CreatureType.z_yellow:
                offsetY = 1f;
                break;
            // z_boss is one of only two cases that also set Z; its X stays at the default 0.
            case CreatureTemplate.CreatureType.z_boss:
                offsetY = 4f;
                offsetZ = 3f;
                break;
            case CreatureTemplate.CreatureType.z_soldierfat:
            case CreatureTemplate.CreatureType.z_bulletproof:
                offsetY = 1f;
                break;
            case CreatureTemplate.CreatureType.z_cheechmarin:
                offsetY = 2f;
                break;
            case CreatureTemplate.CreatureType.z_copsmall:
            case CreatureTemplate.CreatureType.z_megavolt:
                offsetY = 1f;
                break;
            case CreatureTemplate.CreatureType.z_blackSkeleton:
                offsetY = 2f;
                break;
            // z_kamikaze's Y of 3 gives 55 + 2 - 3 = 54 in GetSpawnBarOffset.
            case CreatureTemplate.CreatureType.z_kamikaze:
                offsetY = 3f;
                break;
            case CreatureTemplate.CreatureType.z_yellowFat:
            case CreatureTemplate.CreatureType.z_shielder:
                offsetY = 1f;
                break;
            case CreatureTemplate.CreatureType.z_demon:
                offsetY = 2f;
                break;
            case CreatureTemplate.CreatureType.z_firefighter:
                offsetY = 1f;
                break;
            case CreatureTemplate.CreatureType.z_skeletonMillitary:
                offsetY = 2f;
                break;
            case CreatureTemplate.CreatureType.z_undead:
                offsetY = 1f;
                break;
            // z_necromancer has Y 0, so GetSpawnBarOffset subtracts nothing for it: 57 + 2 - 0 =
            // 59.
            case CreatureTemplate.CreatureType.z_necromancer:
                offsetY = 0f;
                break;
            case CreatureTemplate.CreatureType.z_paramedic:
            case CreatureTemplate.CreatureType.z_freehugs:
            case CreatureTemplate.CreatureType.z_dog:
            case CreatureTemplate.CreatureType.z_chinese:
            case CreatureTemplate.CreatureType.z_girl:
            case CreatureTemplate.CreatureType.z_chineseExpl:
            case CreatureTemplate.CreatureType.z_monk:
            case CreatureTemplate.CreatureType.z_rotten:
            case CreatureTemplate.CreatureType.z_psy:
            case CreatureTemplate.CreatureType.z_preAlien:
            case CreatureTemplate.CreatureType.z_skeletonSapper:
            case CreatureTemplate.CreatureType.z_putrid:
                offsetY = 1f;
                break;
            // z_sphere's Y of 5 is exceeded only by z_egg (8) and z_cephalopoda (16); its spawn
            // bar works out to 34 + 2 - 5 = 31.
            case CreatureTemplate.CreatureType.z_sphere:
                offsetY = 5f;
                break;
            case CreatureTemplate.CreatureType.z_offal:
                offsetY = 1f;
                break;
            case CreatureTemplate.CreatureType.z_alienNaked:
            case CreatureTemplate.CreatureType.z_alienNakedRun:
            case CreatureTemplate.CreatureType.z_alienCop:
            case CreatureTemplate.CreatureType.z_insect:
                offsetY = 1f;
                break;
            // The egg types read the shared constants, so changing EggOffsetY or PreEggOffsetY
            // also shifts their spawn bar: z_egg gives 41 + 2 - 8 = 35 and z_preEgg gives 58 + 2 -
            // 4 = 56.
            case CreatureTemplate.CreatureType.z_egg:
                offsetY = EggOffsetY;
                break;
            case CreatureTemplate.CreatureType.z_preEgg:
                offsetY = PreEggOffsetY;
                break;
            case CreatureTemplate.CreatureType.z_pumpkinNaked:
            case CreatureTemplate.CreatureType.z_pumpkinNakedRun:
                offsetY = 2f;
                break;
            case CreatureTemplate.CreatureType.z_chopper:
            case CreatureTemplate.CreatureType.z_swat:
                offsetY = 2f;
                break;
            case CreatureTemplate.CreatureType.z_builderRun:
                offsetY = 2f;
                break;
            case CreatureTemplate.CreatureType.z_soldier:
            case CreatureTemplate.CreatureType.z_xmasCop:
                offsetY = 2f;
                break;
            case CreatureTemplate.CreatureType.z_xmasNaked:
            case CreatureTemplate.CreatureType.z_xmasNakedRun:
            case CreatureTemplate.CreatureType.z_xmasGirl:
                offsetY = 1f;
                break;
            case CreatureTemplate.CreatureType.z_heavyGuard:
                offsetY = 2f;
                break;
            case CreatureTemplate.CreatureType.z_prisoner:
                offsetY = 1f;
                break;
            case CreatureTemplate.CreatureType.z_prisonerLocusts:
                offsetY = 2f;
                break;
            // z_cephalopoda is the only case with a non-zero X, and all three of its values are
            // far larger than any other case's. Its spawn bar is 164 + 2 - 16 = 150.
            case CreatureTemplate.CreatureType.z_cephalopoda:
                offsetX = -190f;
                offsetY = 16f;
                offsetZ = 20f;
                break;
            case CreatureTemplate.CreatureType.z_twins:
                offsetY = 3f;
                break;
            case CreatureTemplate.CreatureType.z_crank:
                // z_crank, like z_necromancer, has Y 0, so its spawn bar is 50 + 2 - 0 = 52.
                offsetY = 0f;
                break;
            // b_ and h_ types are listed here too. Any of them that UnitsManager reports as a
            // bandit or human person would otherwise throw in the default branch.
            case CreatureTemplate.CreatureType.b_naked:
                offsetY = 2f;
                break;
            case CreatureTemplate.CreatureType.b_farmer:
            case CreatureTemplate.CreatureType.b_builder:
            case CreatureTemplate.CreatureType.b_cap:
            case CreatureTemplate.CreatureType.b_crazy:
            case CreatureTemplate.CreatureType.b_biker:
                offsetY = 1f;
                break;
            case CreatureTemplate.CreatureType.h_naked:
            case CreatureTemplate.CreatureType.h_farmer:
            case CreatureTemplate.CreatureType.h_charlotte:
            case CreatureTemplate.CreatureType.h_builder:
            case CreatureTemplate.CreatureType.h_carlos:
            case CreatureTemplate.CreatureType.h_chopper:
            case CreatureTemplate.CreatureType.h_agent:
            case CreatureTemplate.CreatureType.h_carol:
            case CreatureTemplate.CreatureType.h_queen:
            case CreatureTemplate.CreatureType.h_agent002:
            case CreatureTemplate.CreatureType.h_toadstool:
                offsetY = 1f;
                break;
            // h_cop is the only h_ case with Y 3; its spawn bar is 57 + 2 - 3 = 56.
            case CreatureTemplate.CreatureType.h_cop:
                offsetY = 3f;
                break;
            case CreatureTemplate.CreatureType.h_welder:
            case CreatureTemplate.CreatureType.h_puke:
                offsetY = 1f;
                break;
            case CreatureTemplate.CreatureType.h_cheechmarin:
                offsetY = 2f;
                break;
            case CreatureTemplate.CreatureType.h_glenn:
            case CreatureTemplate.CreatureType.h_firefighter:
            case CreatureTemplate.CreatureType.h_flamethrower:
            case CreatureTemplate.CreatureType.h_jailer:
            case CreatureTemplate.CreatureType.h_jailerrifle:
                offsetY = 1f;
                break;
            case CreatureTemplate.CreatureType.h_ballisticShielder:
                offsetY = 2f;
                break;
            case CreatureTemplate.CreatureType.h_soldierCap:
            case CreatureTemplate.CreatureType.h_medic:
            case CreatureTemplate.CreatureType.h_judi:
            case CreatureTemplate.CreatureType.h_grenader:
            case CreatureTemplate.CreatureType.h_saw:
            case CreatureTemplate.CreatureType.h_guard:
            case CreatureTemplate.CreatureType.h_sonya:
            case CreatureTemplate.CreatureType.h_berserker:
            case CreatureTemplate.CreatureType.h_mechanic:
            case CreatureTemplate.CreatureType.h_sniper:
            case CreatureTemplate.CreatureType.h_lester:
            case CreatureTemplate.CreatureType.h_hero:
                offsetY = 1f;
                break;
            // h_heavyGuard and z_heavyGuard both use Y 2 and base offset 57, so both give 57 + 2 -
            // 2 = 57.
            case CreatureTemplate.CreatureType.h_heavyGuard:
                offsetY = 2f;
                break;
            // h_specops, h_austin, h_swat and h_lightSoldier each have their own case with the
            // same value 1; merging them into one label group would not change any result.
            case CreatureTemplate.CreatureType.h_specops:
                offsetY = 1f;
                break;
            case CreatureTemplate.CreatureType.h_austin:
                offsetY = 1f;
                break;
            case CreatureTemplate.CreatureType.h_swat:
                offsetY = 1f;
                break;
            case CreatureTemplate.CreatureType.h_lightSoldier:
                offsetY = 1f;
                break;
            // Fallback for types with no case. Types that UnitsManager classifies as human person,
            // zombie or bandit throw here. Adding such a creature type without a case therefore
            // fails at run time whenever its offset is requested, including through
            // GetSpawnBarOffset.
            default:
            {
                if (UnitsManager.IsHumanPerson(creatureType) ||
                    UnitsManager.IsZombie(creatureType) ||
                    UnitsManager.IsBandit(creatureType) )
                    throw new Exception("sprite offset is not set for unit " + creatureType);

                // Reached only for types outside all three UnitsManager groups; they get Y 2, with
                // X and Z left at 0.
                offsetY = 2f;
                break;
            }

        }
    }

    /// <summary>
    /// Returns a per-type base offset (51 when the switch has no case for the type), plus a fixed
    /// barOffset of 2, minus the creature's foot Y from GetFootOffsetY.
    /// </summary>
    public static float GetSpawnBarOffset(CreatureTemplate.CreatureType creature)
    {
        // The default base offset applies to any type the switch below does not list; that switch
        // has no default label.
        var offset = 51;
        // Fixed amount added for every type after the switch.
        var barOffset = 2;
        float footOffsetX, footOffsetY, footOffsetZ;
        // Called before the switch, so a zombie, human or bandit type missing from
        // GetFootOffsetY's table throws here even if it has a case below.
        GetFootOffsetY(creature, out footOffsetX, out footOffsetY, out footOffsetZ);
        switch (creature)
        {
            // z_cop gives 58 + 2 - 2 = 58; whenever the foot Y is 2, the result equals the base
            // offset.
            case CreatureTemplate.CreatureType.z_cop:
                offset = 58;
                break;
            case CreatureTemplate.CreatureType.z_boomer:
                offset = 77;
                break;
            case CreatureTemplate.CreatureType.z_builder:
                offset = 56;
                break;
            case CreatureTemplate.CreatureType.z_skeleton:
                offset = 53;
                break;
            case CreatureTemplate.CreatureType.z_smoker:
                offset = 55;
                break;
            case CreatureTemplate.CreatureType.z_yellow:
                offset = 53;
                break;
            // z_boss takes 81 here and Y 4 from the foot table, giving 81 + 2 - 4 = 79.
            case CreatureTemplate.CreatureType.z_boss:
                offset = 81;
                break;
            case CreatureTemplate.CreatureType.z_bulletproof:
            case CreatureTemplate.CreatureType.z_soldierfat:
                offset = 57;
                break;
            case CreatureTemplate.CreatureType.z_copsmall:
                offset = 55;
                break;
            case CreatureTemplate.CreatureType.z_megavolt:
                offset = 63;
                break;
            case CreatureTemplate.CreatureType.z_blackSkeleton:
                offset = 53;
                break;
            case CreatureTemplate.CreatureType.z_kamikaze:
                offset = 55;
                break;
            case CreatureTemplate.CreatureType.z_yellowFat:
                offset = 62;
                break;
            case CreatureTemplate.CreatureType.z_shielder:
                offset = 61;
                break;
            case CreatureTemplate.CreatureType.z_demon:
                offset = 74;
                break;
            case CreatureTemplate.CreatureType.z_firefighter:
                offset = 57;
                break;
            case CreatureTemplate.CreatureType.z_skeletonMillitary:
                offset = 55;
                break;
            case CreatureTemplate.CreatureType.z_undead:
                offset = 55;
                break;
            case CreatureTemplate.CreatureType.z_necromancer:
                offset = 57;
                break;
            case CreatureTemplate.CreatureType.z_paramedic:
                offset = 52;
                break;
            case CreatureTemplate.CreatureType.z_freehugs:
                offset = 50;
                break;
            // z_dog has the smallest base offset in the table; its result is 33 + 2 - 1 = 34.
            case CreatureTemplate.CreatureType.z_dog:
                offset = 33;
                break;
            case CreatureTemplate.CreatureType.z_chinese:
                offset = 51;
                break;
            case CreatureTemplate.CreatureType.z_girl:
                offset = 51;
                break;
            case CreatureTemplate.CreatureType.z_chineseExpl:
                offset = 51;
                break;
            case CreatureTemplate.CreatureType.z_monk:
                offset = 51;
                break;
            case CreatureTemplate.CreatureType.z_rotten:
                offset = 51;
                break;
            case CreatureTemplate.CreatureType.z_psy:
                offset = 53;
                break;
            case CreatureTemplate.CreatureType.z_preAlien:
                offset = 52;
                break;
            case CreatureTemplate.CreatureType.z_skeletonSapper:
                offset = 55;
                break;
            case CreatureTemplate.CreatureType.z_putrid:
                offset = 67;
                break;
            case CreatureTemplate.CreatureType.z_sphere:
                offset = 34;
                break;
            case CreatureTemplate.CreatureType.z_offal:
                offset = 52;
                break;
            case CreatureTemplate.CreatureType.z_alienNaked:
            case CreatureTemplate.CreatureType.z_alienNakedRun:
                offset = 51;
                break;
            case CreatureTemplate.CreatureType.z_alienCop:
                offset = 54;
                break;
            case CreatureTemplate.CreatureType.z_insect:
                offset = 65;
                break;
            case CreatureTemplate.CreatureType.z_egg:
                offset = 41;
                break;
            case CreatureTemplate.CreatureType.z_preEgg:
                offset = 58;
                break;
            // The pumpkin types match a case but leave offset at the default 51, giving 51 + 2 - 2
            // = 51; removing these labels would give the same result.
            case CreatureTemplate.CreatureType.z_pumpkinNaked:
            case CreatureTemplate.CreatureType.z_pumpkinNakedRun:
                break;
            case CreatureTemplate.CreatureType.z_chopper:
                offset = 75;
                break;
            case CreatureTemplate.CreatureType.z_swat:
                offset = 59;
                break;
            case CreatureTemplate.CreatureType.z_builderRun:
                offset = 56;
                break;
            case CreatureTemplate.CreatureType.z_soldier:
                offset = 52;
                break;
            case CreatureTemplate.CreatureType.z_xmasCop:
                offset = 58;
                break;
            case CreatureTemplate.CreatureType.z_xmasNaked:
            case CreatureTemplate.CreatureType.z_xmasNakedRun:
            case CreatureTemplate.CreatureType.z_xmasGirl:
                offset = 51;
                break;
            case CreatureTemplate.CreatureType.z_heavyGuard:
                offset = 57;
                break;
            case CreatureTemplate.CreatureType.z_prisoner:
                offset = 52;
                break;
            case CreatureTemplate.CreatureType.z_prisonerLocusts:
                offset = 46;
                break;
            // This is the largest base offset in the table; combined with a foot Y of 16 the
            // result is 164 + 2 - 16 = 150.
            case CreatureTemplate.CreatureType.z_cephalopoda:
                offset = 164;
                break;
            case CreatureTemplate.CreatureType.z_twins:
                offset = 51;
                break;
            case CreatureTemplate.CreatureType.z_crank:
                offset = 50;
                break;
            case CreatureTemplate.CreatureType.b_naked:
                offset = 52;
                break;
            case CreatureTemplate.CreatureType.b_farmer:
                offset = 53;
                break;
            case CreatureTemplate.CreatureType.b_builder:
                offset = 56;
                break;
            // A label group here can mix b_ and h_ types, unlike the grouping in GetFootOffsetY.
            // The two switches are independent, so moving a type in one table does not affect the
            // other.
            case CreatureTemplate.CreatureType.b_cap:
            case CreatureTemplate.CreatureType.h_agent002:
                offset = 53;
                break;
            case CreatureTemplate.CreatureType.b_crazy:
                offset = 52;
                break;
            case CreatureTemplate.CreatureType.b_biker:
                offset = 56;
                break;
            case CreatureTemplate.CreatureType.h_naked:
            case CreatureTemplate.CreatureType.h_agent:
            case CreatureTemplate.CreatureType.h_carol:
            case CreatureTemplate.CreatureType.h_toadstool:
                offset = 52;
                break;
            case CreatureTemplate.CreatureType.h_farmer:
                offset = 54;
                break;
            case CreatureTemplate.CreatureType.h_charlotte:
                offset = 53;
                break;
            case CreatureTemplate.CreatureType.h_builder:
                offset = 55;
                break;
            case CreatureTemplate.CreatureType.h_chopper:
                offset = 59;
                break;
            case CreatureTemplate.CreatureType.h_cop:
                offset = 57;
                break;
            case CreatureTemplate.CreatureType.h_specops:
                offset = 58;
                break;
            case CreatureTemplate.CreatureType.h_cheechmarin:
                offset = 52;
                break;
            case CreatureTemplate.CreatureType.h_glenn:
            case CreatureTemplate.CreatureType.h_glenn2:
                offset = 52;
                break;
            case CreatureTemplate.CreatureType.h_firefighter:
                offset = 57;
                break;
            case CreatureTemplate.CreatureType.h_flamethrower:
                offset = 58;
                break;
            case CreatureTemplate.CreatureType.h_queen:
                offset = 55;
                break;
            case CreatureTemplate.CreatureType.h_jailer:
                offset = 53;
                break;
            case CreatureTemplate.CreatureType.h_jailerrifle:
                offset = 53;
                break;
            // h_ballisticShielder pairs one of the larger h_ base offsets with Y 2, so its result
            // is 66 + 2 - 2 = 66.
            case CreatureTemplate.CreatureType.h_ballisticShielder:
                offset = 66;
                break;
            case CreatureTemplate.CreatureType.h_soldierCap:
                offset = 56;
                break;
            case CreatureTemplate.CreatureType.h_medic:
                offset = 52;
                break;
            case CreatureTemplate.CreatureType.h_judi:
                offset = 51;
                break;
            case CreatureTemplate.CreatureType.h_grenader:
                offset = 55;
                break;
            case CreatureTemplate.CreatureType.h_saw:
                offset = 55;
                break;
            case CreatureTemplate.CreatureType.h_guard:
                offset = 57;
                break;
            case CreatureTemplate.CreatureType.h_sonya:
                offset = 51;
                break;
            case CreatureTemplate.CreatureType.h_berserker:
                offset = 59;
                break;
            case CreatureTemplate.CreatureType.h_mechanic:
                offset = 51;
                break;
            case CreatureTemplate.CreatureType.h_sniper:
                offset = 54;
                break;
            case CreatureTemplate.CreatureType.h_lester:
                offset = 54;
                break;
            case CreatureTemplate.CreatureType.h_hero:
                offset = 55;
                break;
            case CreatureTemplate.CreatureType.h_heavyGuard:
                offset = 57;
                break;
            case CreatureTemplate.CreatureType.h_austin:
                offset = 52;
                break;
            case CreatureTemplate.CreatureType.h_swat:
                offset = 57;
                break;
            case CreatureTemplate.CreatureType.h_lightSoldier:
                offset = 54;
                break;
        }
        // The int offsets and the float foot Y combine in float arithmetic, so a fractional foot
        // offset passes through unrounded. For a type with no case in either table and outside the
        // three UnitsManager groups, the result is 51 + 2 - 2 = 51.
        return offset + barOffset - footOffsetY;
    }
}
