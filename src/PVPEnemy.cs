/*
 * Holds one PVP opponent's data behind privately set properties: id, nick, unit deck, bus paint,
 * equipped parts and whether they were already defeated. AlreadyDefeated feeds
 * PVPBattleSettings.PrevDefeatedUserIds.
 */
using System;
using System.Collections.Generic;

public class PVPEnemy
{
    public PVPEnemy(String userId, String nick, List<PVPUnit> deck, PaintManager.Paint paint, List<OwnedPart> parts, Boolean alreadyDefeated)
    {
        UserId = userId;
        Nick = nick;
        Deck = deck;
        AlreadyDefeated = alreadyDefeated;
        BusPaint = paint;
        EquippedParts = parts;
    }

    public String UserId { get; private set; }
    public String Nick { get; private set; }
    public List<PVPUnit> Deck { get; private set; }
    public Boolean AlreadyDefeated { get; private set; }
    public PaintManager.Paint BusPaint { get; private set; }
    public List<OwnedPart> EquippedParts { get; private set; }
}
