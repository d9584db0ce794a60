/*
 * Holds per-platform string constants keyed by the Keys enum and fills them lazily on first
 * access. Init stores the common privacy-policy entry and then the entries for the running
 * platform: Android, the three WSA player variants, the Windows editor or iOS. Any other platform
 * gets only the common entry. Each static property reads through GetValue, which throws when the
 * current platform has no entry for the key, so callers can test HaveValue first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static UnityEngine.RuntimePlatform;

public class PlatformConstants
{
    /// <summary>
    /// None is never stored on any platform, so GetValue(None) always throws.
    /// </summary>
    public enum Keys
    {
        None,
        WriteReviewAddress,
        DownloadDAZW,
        DownloadDA,
        DeeplinkDA,
        SourceAppDA,
        PrivacyPolicy,
    }

    /// <summary>
    /// Present on every platform listed in Init, but it throws on platforms that are not listed.
    /// </summary>
    public static string WriteReviewAddress => GetValue(Keys.WriteReviewAddress).ToString();

    /// <summary>
    /// Download link to complete package
    /// </summary>
    public static string DownloadDAZW => GetValue(Keys.DownloadDAZW).ToString();

    /// <summary>
    /// Download link to Dead Ahead's package only
    /// </summary>
    public static string DownloadDA => GetValue(Keys.DownloadDA).ToString();

    /// <summary>
    /// Deeplink that opens Dead Ahead.
    /// </summary>
    public static string DeeplinkDA => GetValue(Keys.DeeplinkDA).ToString();

    /// <summary>
    /// Set only on Android and iOS; reading it anywhere else throws.
    /// </summary>
    public static string SourceAppDA => GetValue(Keys.SourceAppDA).ToString();

    /// <summary>
    /// Present on every platform because InitCommon runs before the platform-specific step.
    /// </summary>
    public static string PrivacyPolicy => GetValue(Keys.PrivacyPolicy).ToString();

    #region Implementation

    public static bool HaveValue(Keys key)
    {
        // Triggers the same one-time initialization as GetValue, so calling this first is enough
        // to fill the table.
        if (!inited)
            Init();

        return data.ContainsKey(key);
    }

    static void Init()
    {
        InitCommon();
        // Unlisted platforms, such as the standalone Windows player, fall through and keep only
        // the common entry.
        switch (Application.platform)
        {
            case Android:
                InitAndroid();
                break;

            case WSAPlayerARM:
            case WSAPlayerX64:
            case WSAPlayerX86:
                InitWSA();
                break;

            case WindowsEditor:
                InitEditor();
                break;

            case IPhonePlayer:
                InitIOS();
                break;
        }

        // Both HaveValue and GetValue check this flag, so the table is filled once per process.
        inited = true;
    }

    static void InitCommon()
    {
        data[Keys.PrivacyPolicy] = "http://torralio.com/privacy_policy.txt";
    }

    static void InitAndroid()
    {
        data[Keys.WriteReviewAddress] = "https://play.google.com/store/apps/details?id=com.torralio.DeadAheadTactics";
        data[Keys.DownloadDAZW] = "https://play.google.com/store/apps/details?id=com.torralio.DeadAheadTactics";
        data[Keys.DownloadDA] = "https://play.google.com/store/apps/details?id=com.torralio.deadahead";
        data[Keys.DeeplinkDA] = "com.torralio.deadahead";
        data[Keys.SourceAppDA] = "com.torralio.deadahead";
    }

    static void InitEditor()
    {
        data[Keys.WriteReviewAddress] = "https://itunes.apple.com/app/id1017311881?mt=8&action=write-review";
        data[Keys.DownloadDAZW] = "https://itunes.apple.com/app/id1017311881?mt=8";
        // The editor has no deeplink or source-app entries, so those properties throw there.
        data[Keys.DownloadDA] = "http://builds.example/";
    }

    /// <summary>
    /// Only the review address is set, so the download and deeplink properties throw on these
    /// players.
    /// </summary>
    static void InitWSA()
    {
        data[Keys.WriteReviewAddress] = "ms-windows-store://pdp/?ProductId=9N039X6JBKNR";
    }

    static void InitIOS()
    {
        data[Keys.WriteReviewAddress] = "https://itunes.apple.com/app/id1017311881?mt=8&action=write-review";
        data[Keys.DownloadDAZW] = "https://itunes.apple.com/app/id1017311881?mt=8";
        data[Keys.DownloadDA] = "https://itunes.apple.com/app/id1226452820?&mt=8";
        data[Keys.DeeplinkDA] = "daltetec-da://default";
        data[Keys.SourceAppDA] = "com.torralio.deadahead";
    }

    /// <summary>
    /// Values are stored as objects, and each property converts them with ToString.
    /// </summary>
    static object GetValue(Keys key)
    {
        if (!inited)
            Init();

        if (data.TryGetValue(key, out var value))
            return value;
        else
            throw new Exception($"PlatformConstants. Failed to GetValue: {key}; Platform: {Application.platform}");
    }

    #endregion

    static bool inited;
    static Dictionary<Keys, object> data = new Dictionary<Keys, object>();
}
