/*
 * Each enable sets a random local position within plus or minus random on each axis, so (10,0,0)
 * varies only x.
 */
using UnityEngine;

public class RandomLocalPosition : MonoBehaviour
{
	[SerializeField] private Vector3 random;
	
	private void OnEnable()
	{
		transform.localPosition = new Vector3(Random.Range(-random.x,random.x), Random.Range(-random.y,random.y), Random.Range(-random.z,random.z));
	}
}
