using System;
using System.Security.Cryptography;
using SaveGame;
using UnityEngine;

/// <summary>
/// Keeps the password with which the game signs its PvP server requests (PVPManager). It is made
/// once, at random, for a profile that has none, and kept in the server profile, so every device
/// of the same player uses the same password.
/// </summary>
public class PVPServerPasswordHandler : ISaveable
{
    private const int PasswordBytes = 16;

    private static readonly PVPServerPasswordHandler instance = new PVPServerPasswordHandler();

    private PVPServerPasswordHandler()
    {
        Password = string.Empty;
    }

    public static PVPServerPasswordHandler Instance
    {
        get { return instance; }
    }

    public string Password { get; private set; }

    /// <summary>
    /// The profile is loaded after the config and the date (ConfigAndDateLoader.Loaded); only then
    /// can it be told whether the profile has a password.
    /// </summary>
    public void Init()
    {
        if (ConfigAndDateLoader.Instance.AllLoadStatus == ConfigAndDateLoader.LoadOperation.Success)
            EnsurePassword();
        else
            ConfigAndDateLoader.Instance.Loaded += EnsurePassword;
    }

    /// <summary>
    /// Makes the password if the loaded profile has none, and saves it.
    /// </summary>
    public void EnsurePassword()
    {
        // Before the profile is loaded, a password made now would replace the saved one.
        if (!string.IsNullOrEmpty(Password) ||
            ConfigAndDateLoader.Instance.AllLoadStatus != ConfigAndDateLoader.LoadOperation.Success)
            return;

        Password = GeneratePassword();
        Debug.Log("PVPServerPasswordHandler: new password made");
        SaveGameService.Instance.SaveUserData("PVPServerPasswordHandler.Init", SaveGameService.SaveMode.LocalAndServer);
    }

    private static string GeneratePassword()
    {
        byte[] bytes = new byte[PasswordBytes];
        using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
        {
            rng.GetBytes(bytes);
        }
        return BitConverter.ToString(bytes).Replace("-", string.Empty).ToLowerInvariant();
    }

    public void OnSave(ISaver saverLocal, ISaver saverServer)
    {
        saverServer.SaveItem("PVPServerPasswordHandler.password", Password);
    }

    public void CleanupBeforeOnLoad()
    {
        Password = string.Empty;
    }

    public void OnLoad(ILoader loaderLocal, ILoader loaderServer)
    {
        Password = loaderServer.LoadItem("PVPServerPasswordHandler.password", string.Empty);
    }
}
