using System.Collections.Generic;

namespace Leaderboards
{
    /// <summary>
    /// Progress of every achievement as loaded from the platform, by achievement id, in percent.
    /// </summary>
    public delegate void NativeAchievementsLoadedAsPercents(Dictionary<string, float> achievements);

    /// <summary>
    /// Progress of every achievement as loaded from the platform, by achievement id, in steps.
    /// </summary>
    public delegate void NativeAchievementsLoadedAsSteps(Dictionary<string, int> achievements);

    /// <summary>
    /// The platform's achievements (Game Center counts progress in percent, Play Games in steps;
    /// -1 steps unlocks a one-step achievement).
    /// </summary>
    public interface INativeAchievements
    {
        bool IsAchievementsInPercents();

        void LoadAllAsPercents(NativeAchievementsLoadedAsPercents callback);

        void LoadAllAsSteps(NativeAchievementsLoadedAsSteps callback);

        void PostAsPercents(Dictionary<string, float> achievements);

        void PostAsSteps(Dictionary<string, int> achievements);

        void ResetAll();

        void Show();
    }
}
