/*
 * Renders a camera once, on demand, into a given RenderTexture, one frame after the request. A
 * request activates the object, marks the camera as busy and starts a coroutine that waits for the
 * end of the frame, turns off the camera's automatic rendering, points it at the texture and
 * renders it by hand. The post-render callback then clears the busy state. Clean detaches the
 * texture and deactivates the object.
 */
using System.Collections;
using UnityEngine;

public class ZombiepediaCamera : MonoBehaviour {

    [SerializeField]
    private Camera cameraComponent;

    [SerializeField]
    private Canvas contentHolder;

    private bool                 renderCalled;
    private IEnumerator          renderProcess;

    public bool WaitRender { get; private set; }

    public Camera Camera {
        get { return cameraComponent; }
    }

    public Canvas ContentHolder {
        get { return contentHolder; }
    }

    /// <summary>
    /// Only one render may be pending at a time, so a second call before the post-render callback
    /// clears WaitRender throws.
    /// </summary>
    public void CallDelayedRender(RenderTexture texture) {
        if (WaitRender) {
            throw new System.InvalidOperationException("Zombiepedia camera can't render while waiting for last render end");
        }

        gameObject.SetActive(true);

        WaitRender    = true;
        renderCalled  = false;
        renderProcess = DelayRender(texture);

        StartCoroutine(renderProcess);
    }

    private IEnumerator DelayRender(RenderTexture texture) {
        yield return new WaitForEndOfFrame();

        // Disabling the camera stops Unity from rendering it every frame, so the explicit Render
        // call below is its only render.
        if (Camera.enabled) {
            Camera.enabled = false;
        }

        Camera.targetTexture = texture;

        // Set before Render so that the post-render callback this render triggers sees that a
        // requested render has finished.
        renderCalled = true;
        Camera.Render();
    }

    private void OnPostRender() {
        // Ignores renders that were not started by DelayRender.
        if (!renderCalled || !WaitRender) {
            return;
        }

        WaitRender    = false;
        renderCalled  = false;
        renderProcess = null;
    }

    public void Clean() {
        WaitRender            = false;
        Camera.targetTexture  = null;

        gameObject.SetActive(false);
    }
}
