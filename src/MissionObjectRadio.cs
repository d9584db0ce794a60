/*
 * Places a radio mission object at its configured X and Z. In the game it also plays the radio
 * lines as speech balloons. InitEditor and InitGame share CommonInit. Only InitGame starts the
 * coroutine that spawns one balloon per radio line.
 */
using UnityEngine;
using System.Collections;

public class MissionObjectRadio : MonoBehaviour, MissionObjectsManager.IMissionObject {

	[SerializeField]
	private string originalName;
    [SerializeField]
    private Transform balloonHolder;

	public void InitEditor (MissionInfo.MissionObject configData)
	{
        CommonInit(configData);
	}

    public void InitGame(MissionInfo.MissionObject configData)
    {
        CommonInit(configData);
        StartCoroutine(SpawnBalloons());
    }

    private void CommonInit(MissionInfo.MissionObject configData)
    {
        originalName = configData.Name;
        transform.position = new Vector3((float)configData.X, 0f, (float)configData.Z);
    }

    private IEnumerator SpawnBalloons()
    {
        FxBalloon spawned;
        // One wait object is reused for every pause, giving 10 seconds between balloons.
        WaitForSeconds waitForNextReplic = new WaitForSeconds(10f);

        // Steps through every radio line in order. A null result means no balloon could be
        // spawned, and that ends the whole sequence early.
        for(int i = 0; i < UnitReplics.Instance.Infos[UnitReplics.ReplicType.Radio].Count; i++)
        {
            spawned = SpawnBalloon(i);

            if (spawned == null)
                break;

            yield return waitForNextReplic;
        }
    }

    /// <summary>
    /// Returns null without spawning when FxBalloon.CanSpawnBalloon(true) refuses. Otherwise it
    /// creates the balloon under balloonHolder with the text of the given line and returns it.
    /// </summary>
    public FxBalloon SpawnBalloon(int replicIndex)
    {
        if (FxBalloon.CanSpawnBalloon(true) == false)
            return null;
        
        string text = UnitReplics.Instance.GetReplic(UnitReplics.ReplicType.Radio, replicIndex);

        FxBalloon newBalloon = Instantiate<FxBalloon>(GameController.Instance.BattleEffects.FxBalloon, balloonHolder, false);
        // The balloon sits 50 units above the holder, with a small negative z offset.
        newBalloon.transform.localPosition = new Vector3(0f, 50f, -0.01f);
        newBalloon.Text = text;

        return newBalloon;
    }

    public MissionInfo.MissionObject ConvertToInfo ()
	{
		MissionInfo.MissionObject result = new MissionInfo.MissionObject ();
		result.Name = originalName;
		result.X = Mathf.RoundToInt (transform.position.x);
		result.Z = Mathf.RoundToInt (transform.position.z);

		return result;
	}
}
