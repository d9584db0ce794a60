/*
 * Gathers debug text in a static buffer that outlives instances and copies it into the overlay
 * text once, when an instance wakes. Instance points at the live overlay until it is destroyed.
 */
using System;
using UnityEngine;

public class VictoryMenuDebugRewards : MonoBehaviour
{
    #region Static
    
    public static VictoryMenuDebugRewards Instance
    {
        get;
        private set;
    }
    
    private static string textToLog;
    
    public static void Clear()
    {
        textToLog = string.Empty;
    }

    public static void Log(string text)
    {
        // Each call appends one line. Text added after Awake is not pushed to the overlay here.
        textToLog += text + Environment.NewLine;
    }
    
    #endregion

    [SerializeField]
    private TextV2 debugText;

    #region Unity

    private void Awake()
    {
        Instance = this;
        this.debugText.text = textToLog;
    }

    private void OnDestroy()
    {
        Instance = null;
    }

    #endregion
    
    public TextV2 DebugText
    {
        get
        {
            return this.debugText;
        }
    }
}
