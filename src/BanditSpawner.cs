/*
 * Bandit creature types leave through a truck door spawner, while every other type goes through
 * the base zombie spawner with its Z capped by the truck. InitBanditSpawner must run first: it
 * wires the door spawner, starts the mission waves, then freezes them and locks the door until
 * ActivateSpawner, and each wave restart locks them again.
 */
using UnityEngine;

public partial class BanditSpawner : ZombieSpawner {
    [SerializeField]
	private BanditTruckSpawner truckSpawner;
    
    private BanditTruckController Truck { get; set; }
    private const float DistanceBetweenBumperAndSpawner = 120f;

    public override float XPosUnderShooterFire {       
        get {
            // Sits 120 units short of the door spawner's value, e.g. 500 gives 380.
            return truckSpawner.XPosUnderShooterFire - DistanceBetweenBumperAndSpawner;
        }
    }

    public void InitBanditSpawner(UnitTeam team, BanditTruckController truck) {
        truckSpawner.InitDoorSpawner(team, truck);
        InitZombieSpawner(team, base.transform, true);
		Truck = truck;
        FreezeOnFirstCard = true;

		var mission = GameController.Settings.Mission;
        BeginSpawn(mission.ZombieStartWave, mission.SpawnUnderTheRoad, mission.ZombieMainWave, mission.ZombieFinalWave, mission.MissionTimeSeconds);
		// The waves above are scheduled but stay frozen, with the door locked, until
		// ActivateSpawner is called.
		DeactivateSpawner();
		WaveRestarting += OnWaveRestarting;
	}

    protected override void RequestSpawn(CreatureTemplate.CreatureType visualType, float startXPos, float posZ, int spawnLookDirectionX, Color overrideColor, CreatureTemplate.CreatureType resurrectFrom = CreatureTemplate.CreatureType.None, int resurrectCounter = 0, bool fromStartWave = false, bool fromFinalWave = false) {
        if (UnitsManager.IsBandit(visualType)) {
            truckSpawner.AutoSpawn(visualType, false);
        } else {           
            float safePosZ = Truck.GetSafePositionZ();
            // Caps Z at the truck's safe value: with a safe Z of 4, a request at 6 spawns at 4,
            // while one at 3 is left as it is.
            if (posZ > safePosZ) {
                posZ = safePosZ;
            }
            base.RequestSpawn(visualType, startXPos, posZ, spawnLookDirectionX, overrideColor, resurrectFrom, resurrectCounter, fromStartWave, fromFinalWave);
        }
	}

	public void ActivateSpawner() {
		FreezeOnFirstCard = false;
		if (!truckSpawner.DoorActive) {
			truckSpawner.Activate();
		}
	}

	private void OnWaveRestarting() {
		DeactivateSpawner();
	}

	public void DeactivateSpawner() {
		FreezeOnFirstCard = true;
		truckSpawner.LockDoorNow();
	}

	private void OnDestroy() {
		WaveRestarting -= OnWaveRestarting;
	}
}
