/*
 * Asset that holds a BanditTruckController reference for other code to read.
 */
using UnityEngine;

public class BanditTruckScriptableObject : ScriptableObject {
	[SerializeField]
	private BanditTruckController controller;

	public BanditTruckController Controller {
		get {
			return controller;
		}
	}
}
