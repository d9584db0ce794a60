/*
 * Holds one PVP run: a fixed list of enemies fought in order, the cursor CurrentBattleNumber and
 * the indices of battles won. NextBattle records a win and advances for every enemy except the
 * last; FinishLastBattle records the final result without moving. PrevDefeatedUserIds lists
 * enemies beaten before this run, and NewDefeatedUserIds lists those won in it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class PVPBattleSettings
{

    public PVPBattleSettings(BattleMode currentMode, List<PVPUnit> currentPlayerDeck, List<PVPEnemy> enemies, Int32 instaPromoteWins, Int32 currentLeague)
    {
        CurrentMode = currentMode;
        CurrentPlayerDeck = currentPlayerDeck;
        Enemies = enemies;
        InstaPromoteWins = instaPromoteWins;
        CurrentLeague = currentLeague;
        CurrentBattleNumber = 0;
        WonBattles = new List<Int32>();
    }

    public enum BattleMode
    {
        User, Room
    }

    public BattleMode CurrentMode { get; private set; }
    public List<PVPUnit> CurrentPlayerDeck { get; private set; }
    /// <summary>
    /// Throws if Enemies is empty, because index 0 is then out of range.
    /// </summary>
    public PVPEnemy CurrentEnemy { get { return Enemies[CurrentBattleNumber]; } }
    public Int32 CurrentBattleNumber { get; private set; }
    public Int32 InstaPromoteWins { get; private set; }
    public Int32 CurrentLeague { get; private set; }
    public List<PVPEnemy> Enemies { get; private set; }
    public List<Int32> WonBattles { get; private set; }
    public List<String> PrevDefeatedUserIds { get { return Enemies.Where(e => e.AlreadyDefeated).Select(e => e.UserId).ToList(); } }
    public List<String> NewDefeatedUserIds { get { return WonBattles.Select(i => Enemies[i].UserId).ToList(); } }

    public void NextBattle(Boolean defeatedCurrentEnemy)
    {
        // Example with 3 enemies: the call is allowed at indices 0 and 1; at index 2 it throws,
        // and FinishLastBattle must be used instead.
        if (CurrentBattleNumber >= Enemies.Count - 1)
        {
            throw new Exception();
        }

        if (defeatedCurrentEnemy)
        {
            WonBattles.Add(CurrentBattleNumber);
        }

        CurrentBattleNumber += 1;
    }

    public void FinishLastBattle(Boolean defeatedCurrentEnemy)
    {
        // Throws unless the cursor is on the last enemy, so every earlier battle must first pass
        // through NextBattle.
        if (CurrentBattleNumber != Enemies.Count - 1)
        {
            throw new Exception();
        }

        if (defeatedCurrentEnemy)
        {
            WonBattles.Add(CurrentBattleNumber);
        }
    }
}
