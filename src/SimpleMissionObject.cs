/*
 * Converts a placed mission object to and from MissionObject data. Saving stores its name and its
 * world x and z rounded to whole units. Editor and game loading do the same thing: they restore
 * the name and place the object at those coordinates with y set to 0.
 */
using UnityEngine;
using static MissionInfo;

public class SimpleMissionObject : MonoBehaviour, MissionObjectsManager.IMissionObject
{
	[SerializeField]
	private string originalName;


	public MissionObject ConvertToInfo()
	{
		MissionObject missionObject = new MissionObject();
		missionObject.Name = this.originalName;
		missionObject.X = Mathf.RoundToInt(this.transform.position.x);
		missionObject.Z = Mathf.RoundToInt(this.transform.position.z);
		return missionObject;
	}


	public void InitEditor(MissionObject configData)
	{
		this.CommonInit(configData);
	}


	public void InitGame(MissionObject configData)
	{
		this.CommonInit(configData);
	}


	private void CommonInit(MissionObject configData)
	{
		this.originalName = configData.Name;
		this.transform.position = new Vector3((float)configData.X, 0f, (float)configData.Z);
	}
}
