/*
 * Asset pairing one set of battle resources with barricade positions, exposing both as read-only
 * properties over fields assigned in the Unity inspector.
 */
using UnityEngine;

namespace PRILEVIO.WeeklyEvent.Battle
{
    public class CornFarmResourcesScriptable : ScriptableObject
    {
        [SerializeField]
        private SetBattleResourcesScriptable resources;

        [SerializeField]
        private BarricadePositions positions;

        public SetBattleResourcesScriptable Resources
        {
            get { return resources; }
        }

        public BarricadePositions Positions
        {
            get { return positions; }
        }
    }
}
