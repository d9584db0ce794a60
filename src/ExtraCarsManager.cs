/*
 * Spawns the mission's optional extra car when constructed and keeps a flag saying whether an
 * extra car reward is needed.
 */
using UnityEngine;
using System.Text.RegularExpressions;

public class ExtraCarsManager
{
    public const string RegexPattern = "[^0-9]+";

    public ExtraCarsManager()
    {
        var missionSettings = GameController.Settings.Mission;
        var extraCar = missionSettings.ExtraCarInfo;

        // A zero position marks a mission without an extra car, so nothing is spawned.
        if (extraCar.Position == Vector3.zero)
        {
            return;
        }

        // The prefab is chosen by the first run of non-digit characters in the car name, so "Van2"
        // gives "Van". The full name is then given to the instance.
        var vanParent = GameController.Instance.ExtraCarsPrefab.
            GetPrefab(Regex.Match(extraCar.Name, RegexPattern).Value);
        var van = Object.Instantiate(vanParent);
        van.name = extraCar.Name;
        van.transform.position = extraCar.Position;
        var vanBehaviour = van.GetComponent<Van>();
        var missionData = MissionsStorage.Instance.GetMissionData(missionSettings.Id, true);
        // The van is told whether this car name is already among the mission's stored opened cars.
        bool openedCarReward = missionData.OpenedCars.Contains(extraCar.Name);
        vanBehaviour.Init(openedCarReward, missionSettings);
    }

    private bool needExtraCarReward;
    public bool NeedExtraCarReward { get { return needExtraCarReward; } }

    public void SetNeedExtraReward()
    {
        needExtraCarReward = true;
    }
}
