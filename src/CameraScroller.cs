/*
 * Turns off this object's Camera and this component once the content Graphic reports a canvas
 * depth other than -1.
 */
using UnityEngine;
using UnityEngine.UI;

public class CameraScroller : MonoBehaviour
{
    [SerializeField]
    [UnityEngine.Serialization.FormerlySerializedAs("_content")]
    private Graphic content;

    void Update()
    {
        if (content.depth != -1)
        {
            GetComponent<Camera>().enabled = false;
            enabled = false;
        }
    }
}
