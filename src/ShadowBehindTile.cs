using UnityEngine;

/// <summary>
/// The shadow drawn behind the map's tile layer; the map keeps it as part of its scene setup.
/// </summary>
public class ShadowBehindTile : MonoBehaviour
{
}
