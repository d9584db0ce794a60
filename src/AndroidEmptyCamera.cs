/*
 * MonoBehaviour whose Awake is empty, so attaching it runs no code.
 */
using UnityEngine;

public class AndroidEmptyCamera : MonoBehaviour {
    void Awake() {
    }
}
