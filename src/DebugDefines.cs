/*
 * Collects debug switches for saving, loading, sound, music, menus, prices, config download, sync,
 * savegame keys and SDK logging. All except IsFreePurchases are static readonly and fixed to
 * false; IsFreePurchases can be set at run time.
 */
using UnityEngine;

public static class DebugDefines
{
    // isSaving enabled on dev device replacing with plain json
    public static readonly bool IsSavingPlainJson = false;
    public static readonly bool IsLoadingPlainJson = false;
    public static readonly bool DisableSound = false;
    public static readonly bool DisableMusic = false;
    public static readonly bool DebugMenuEnabled = false;
    public static readonly bool NoStorePrices = false;
    public static readonly bool SkipWebConfigDownload = false;
    public static readonly bool IsSyncDebug = false;
    public static readonly bool IsSavegameCheckKeys = false;
    public static readonly bool EnableAWSSDKLogging = false;

    public static bool IsFreePurchases
    {
        get; set;
    }
}
