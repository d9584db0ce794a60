using System.Collections.Generic;
using UnityEngine;

namespace Leaderboards
{
    /// <summary>
    /// Achievements where the platform has none: nothing is stored remotely, so loading reports no
    /// progress, and posts and resets are only logged.
    /// </summary>
    internal class AchievementsStub : INativeAchievements
    {
        public bool IsAchievementsInPercents()
        {
            return false;
        }

        public void LoadAllAsPercents(NativeAchievementsLoadedAsPercents callback)
        {
            callback(new Dictionary<string, float>());
        }

        public void LoadAllAsSteps(NativeAchievementsLoadedAsSteps callback)
        {
            callback(new Dictionary<string, int>());
        }

        public void PostAsPercents(Dictionary<string, float> achievements)
        {
            Debug.Log("AchievementsStub.PostAsPercents, " + achievements.Count + " achievements");
        }

        public void PostAsSteps(Dictionary<string, int> achievements)
        {
            Debug.Log("AchievementsStub.PostAsSteps, " + achievements.Count + " achievements");
        }

        public void ResetAll()
        {
            Debug.Log("AchievementsStub.ResetAll");
        }

        public void Show()
        {
            Debug.Log("AchievementsStub.Show");
        }
    }
}
