/*
 * Runs a post-processing pass on the camera this component sits on, using a material that reads a
 * second, screen-sized render texture. Init builds the material and creates the texture. It also
 * spawns a child camera under GameController's main camera that copies its position and
 * orthographic size and renders into that texture, which the shader receives as _DisplacementTex.
 * OnRenderImage then blits each frame through the material, and OnDestroy tears everything down
 * only if Init ran.
 */
using UnityEngine;

public class DisplacementShader : MonoBehaviour
{
    [SerializeField]
    private Shader displacementShader;

    [SerializeField]
    private Camera cameraPrefab;
    
    private Material material;
    private RenderTexture displacementTexture;
    private Camera cameraInstance;

    public bool Inited { get; private set; }

    /// <summary>
    /// Needs GameController.Instance and its MainCamera. OnRenderImage relies on the material,
    /// which is only created here.
    /// </summary>
    public void Init()
    {
        material = new Material(displacementShader);

        displacementTexture = CreateTexture();

        material.SetTexture("_DisplacementTex", displacementTexture);

        cameraInstance = Instantiate(cameraPrefab, GameController.Instance.MainCamera.transform);
        // Parenting makes the camera follow the main camera's later moves, but orthographicSize is
        // copied only once, at Init.
        cameraInstance.transform.position = GameController.Instance.MainCamera.transform.position;
        cameraInstance.targetTexture = displacementTexture;
        cameraInstance.orthographicSize = GameController.Instance.MainCamera.orthographicSize;

        Inited = true;
    }

    private RenderTexture CreateTexture()
    {
        // With no depth buffer and point filtering, each pixel's displacement value is read
        // without blending between neighbours.
        var destination = new RenderTexture(Screen.width,
                                            Screen.height,
                                            0,
                                            RenderTextureFormat.ARGB32,
                                            RenderTextureReadWrite.Default);
        destination.filterMode = FilterMode.Point;
        destination.anisoLevel = 1;
        destination.name = "DisplacementShaderRenderTexture";

        return destination;
    }

    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        Graphics.Blit(source, destination, material);
    }

    void OnDestroy()
    {
        // Without Init the fields were never set, so teardown is skipped.
        if(!Inited)
        {
            return;
        }

        Destroy(material);
        material = null;

        displacementTexture.DiscardContents();
        displacementTexture = null;

        cameraInstance.targetTexture = null;
        Destroy(cameraInstance.gameObject);
        cameraInstance = null;

        // Asks Game, when one exists, to unload assets freed by this teardown on the next frame.
        if(Game.Instance != null)
        {
            Game.Instance.UnloadUnusedAssetsInNextFrame();
        }
    }
}
