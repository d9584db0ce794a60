/*
 * Maps the transform's local position to an index in a serialized list of positions, either
 * reading the current match or snapping to a listed one.
 */
using UnityEngine;

public class PositionChanger : MonoBehaviour
{
    [SerializeField] private System.Collections.Generic.List<Vector3> positions;

    public int PositionIndex
    {
        get
        {
            Vector3 pos = transform.localPosition;
            int ind = positions.FindIndex((Vector3 v) => v == pos);
            // A position matching no entry reads as index 0.
            return ind < 0 ? 0 : ind;
        }
        set { transform.localPosition = positions[value]; }
    }
}
