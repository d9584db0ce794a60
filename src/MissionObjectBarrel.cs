/*
 * Wraps a barrel as a mission object that the mission editor and the game can place from config
 * data and save back. InitEditor and InitGame each spawn a child barrel from the prefab at the
 * configured X and Z. ConvertToInfo reads that child's rounded position back into a record, so it
 * needs one of the Init methods to have run first.
 */
using UnityEngine;

public class MissionObjectBarrel : MonoBehaviour, MissionObjectsManager.IMissionObject {

	[SerializeField]
	private BarrelBehaviour barrelPrefab;
	[SerializeField]
	private string originalName;

	public MissionObjectBarrel()
	{
	}

	public MissionInfo.MissionObject ConvertToInfo ()
	{
		MissionInfo.MissionObject result = new MissionInfo.MissionObject ();
		result.Name = originalName;

		BarrelBehaviour barrelBeh = GetComponentInChildren<BarrelBehaviour> ();
		// Any offset on the holder is moved onto the child barrel and the holder is reset, so only
		// the child's position is saved. The holder's y is halved-divided into z: a holder at (10,
		// 5, 0) shifts the barrel by (10, 0, 10).
		if (transform.position.x != 0 || transform.position.y != 0) {
			barrelBeh.transform.position += new Vector3 (transform.position.x, 0f, transform.position.y / 0.5f);
			transform.position = Vector3.zero;
		}

		result.X = Mathf.RoundToInt (barrelBeh.transform.position.x);
		result.Z = Mathf.RoundToInt (barrelBeh.transform.position.z);

		return result;
	}

	public void InitEditor (MissionInfo.MissionObject configData)
	{
		this.originalName = configData.Name;
		BarrelBehaviour barrelBeh = Instantiate<BarrelBehaviour> (barrelPrefab, transform);
        barrelBeh.transform.position = new Vector3((float)configData.X, 0f, (float)configData.Z);
		// Editor barrels have their health bar removed.
		DestroyImmediate(barrelBeh.HealthBar.gameObject);
	}

	public void InitGame(MissionInfo.MissionObject configData)
	{
		BarrelBehaviour barrelBeh = Instantiate<BarrelBehaviour> (barrelPrefab, transform);
        barrelBeh.transform.position = new Vector3((float)configData.X, 0f, (float)configData.Z);
		// Game barrels are flagged as mission objects and set up on the Left team.
		barrelBeh.IsMissionObject = true;
		barrelBeh.Init (UnitTeam.Left);
	}
}
