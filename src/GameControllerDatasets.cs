public partial class GameController {
    /// <summary>
    /// Battle setup held in GameController's static settings field: Mode picks Awake's branch,
    /// Mission is read in campaign and PvP setup and at the campaign end, and PVPSettings is read
    /// only in PvP.
    /// </summary>
    public class GameControllerSettings
    {
        public GameControllerSettings() {
        }

        public Mode Mode {
            get;
            set;
        }

        public MissionInfo Mission {
            get;
            set;
        }



        public PVPBattleSettings PVPSettings {
            get;
            set;
        }
    }
    /// <summary>
    /// Per-side record; Base, WaterManager and BattleBus are null for spawner-only teams.
    /// </summary>
    public class TeamContent {
        public TeamContent(UnitTeam team, Spawner spawner,  CommonBaseBehaviour @base, WaterManager waterManager, BattleBus battleBus) {
            Team = team;
            Spawner = spawner;
            Base = @base;
            WaterManager = waterManager;
            BattleBus = battleBus;
        }

        public UnitTeam Team {
            get;
            private set;
        }

        public Spawner Spawner {
            get;
            private set;
        }

        public CommonBaseBehaviour Base {
            get;
            private set;
        }

        public WaterManager WaterManager {
            get;
            private set;
        }

        public BattleBus BattleBus {
            get;
            private set;
        }
    }
}
