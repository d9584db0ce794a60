/*
 * Supplies the screen DPI through a single persistent component that is created on demand and can
 * carry an editor-only override.
 */
using UnityEngine;
using System;

[ExecuteInEditMode]
public class DpiManager : MonoBehaviour
{
    public const float BaseDPI = 326;

    private static DpiManager instance;

    public static DpiManager Instance
    {
        get
        {
            // Created on first access through CreateInstance when no instance exists yet.
            return instance ?? CreateInstance();
        }
    }

    public static float DPI
    {
        get
        {
            // Sources are tried in order: the editor override (0 means none), then Screen.dpi,
            // which reports 0 when unknown, then a fixed value chosen by platform.
            float dpi = 0f;
            if (Application.isEditor)
            {
                dpi = Instance.EditorDPIOverride;
            }

            if (dpi == 0f)
            {
                dpi = Screen.dpi;
                if (dpi == 0f)
                {
                    switch (Application.platform)
                    {
                        case RuntimePlatform.IPhonePlayer:
                        case RuntimePlatform.Android:
                            dpi = BaseDPI;
                            break;
                        default:
                            dpi = 96f;
                            break;
                    }
                }
            }

            return dpi;
        }
    }

    [HideInInspector]
    [SerializeField]
    private int editorDPIOverride = 0;

    public int EditorDPIOverride
    {
        get
        {
            return editorDPIOverride;
        }

        set
        {
            if (value == editorDPIOverride)
            {
                return;
            }

            editorDPIOverride = value;
        }
    }

    private static DpiManager CreateInstance()
    {
        // Adding the component runs Awake immediately, which stores the new object in instance, so
        // the next line can return it.
        new GameObject("DpiManager", new Type[] { typeof(DpiManager) });
        return instance;
    }

    private void Awake()
    {
        // A second instance destroys its own GameObject, so only the first one survives scene
        // loads.
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    void OnDestroy()
    {
        // reset the instance.
        if (object.ReferenceEquals(instance, this))
        {
            instance = null;
        }
    }
}
