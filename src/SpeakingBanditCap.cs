/*
 * Saves a bandit cap to mission data and brings it into play. In the editor it adds a mirrored
 * preview unit as a child, and ConvertToInfo saves that child's position. In the game it cancels
 * the zombie spawner's start wave and spawns the cap without a bonus. Two seconds later, if the
 * cap is still alive, it shows a speech balloon and posts an achievement.
 */
using System.Collections;
using UnityEngine;
using static MissionInfo;


public class SpeakingBanditCap : MonoBehaviour, MissionObjectsManager.IMissionObject
{
    [SerializeField]
    private Sprite preview;


    [SerializeField]
    private BattleUnit unitPrefab;

    // Hack - we save & spawn BattleUnit, we needn't CreatureBehaviour here.

    private CommonHumanBehaviour capBehaviour;


    public MissionObject ConvertToInfo()
    {
        MissionObject result = new MissionObject();
        result.Name = "BanditCap";
        BattleUnit behaviour = this.GetComponentInChildren<BattleUnit>();
        // Fix offset. Was obliged due to moving
        if (this.transform.position.x != 0f || this.transform.position.y != 0f) {
            // The child gains the root's x on x and twice the root's y on z; resetting the root
            // then moves the child with it. With an unrotated, unscaled root at (3, 4, 0) and the
            // child at (10, 0, 20), the child ends at (10, -4, 28), so X 10 and Z 28 are saved.
            behaviour.transform.position += new Vector3(this.transform.position.x, 0, this.transform.position.y / 0.5f);
            this.transform.position = Vector3.zero;
        }
        result.X = Mathf.RoundToInt(behaviour.transform.position.x);
        result.Z = Mathf.RoundToInt(behaviour.transform.position.z);

        return result;
    }


    public void InitEditor(MissionObject configData)
    {
        // This child is the BattleUnit that ConvertToInfo later looks up.
        BattleUnit mesh = UnityEngine.Object.Instantiate(this.unitPrefab, this.transform) as BattleUnit;
        

        mesh.transform.position = new Vector3((float)configData.X, 0f, (float)configData.Z);
        mesh.Animator.GetComponent<SpriteRenderer>().sprite = this.preview;
        // The negative x scale mirrors the preview horizontally.
        mesh.SpriteScale = new Vector3(-1f, 1f, 1f);
    }


    public void InitGame(MissionObject configData)
    {
        // Cancels the spawner's pending start wave before the cap is placed.
        GameController.Instance.ZombieSpawner.CancelStartWave();
        CreatureTemplate.CreatureType capType = CreatureTemplate.CreatureType.b_cap;
        this.capBehaviour = GameController.Instance.ZombieSpawner.SpawnUnit(capType, configData.X, configData.Z, -1, Colors.DefaultUnitColor, CreatureTemplate.CreatureType.None, 0, false, false, UnitRandomizer.Bonus.None) as CommonHumanBehaviour;
        // Resets the spawned unit's bonus to None and refreshes its visual effect, so the cap
        // shows no bonus.
        this.capBehaviour.Randomizer.ChangeCurrentBonus(UnitRandomizer.Bonus.None);
        this.capBehaviour.Randomizer.UpdateVisualBonusEffect();
        this.StartCoroutine(this.DelayedSpeak());
    }


    private IEnumerator DelayedSpeak()
    {
        yield return new WaitForSeconds(2f);

        // The unit may have been destroyed or killed during the two-second wait, so the balloon
        // and the achievement post happen only for a living cap.
        if (this.capBehaviour != null && this.capBehaviour.IsDead == false)
        {
            this.capBehaviour.SpawnBalloon(UnitReplics.ReplicType.BanditYouShellNotPass, true);
            AchievementService.Instance.Post(Achievement.MeetRobber, 1);
        }

        yield break;
    }
}
