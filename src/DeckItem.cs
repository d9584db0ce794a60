/*
 * Turns one deck text token into either a delay entry or a creature entry.
 */
using UnityEngine;

public class DeckItem
{
    public enum ItemType
    {
        Creature = 0,
        Delay = 1
    }

    public ItemType Type { get; private set; }
    public CreatureTemplate.CreatureType CreatureType { get; private set; }
    public int DelaySec { get; private set; }

    public static DeckItem FromString(string s)
    {
        int delaySec = 0;
        // Any integer, negative ones included, becomes a delay: "5" gives a Delay item with
        // DelaySec 5 and creature None.
        if (int.TryParse(s, out delaySec))
        {
            return new DeckItem()
            {
                Type = ItemType.Delay,
                CreatureType = CreatureTemplate.CreatureType.None,
                DelaySec = delaySec
            };
        }

        CreatureTemplate.CreatureType creatureType;
        if (!CreatureTemplate.ParseUnit(s, out creatureType))
        {
            Debug.Log(string.Format("Can not parse {0} as creature", s));
            // Callers receive null for a token that is neither an integer nor a creature and must
            // handle it.
            return null;
        }

        // Creature items carry DelaySec -1.
        return new DeckItem()
        {
            Type = ItemType.Creature,
            CreatureType = creatureType,
            DelaySec = -1
        };
    }
}
