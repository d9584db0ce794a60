using System.Collections.Generic;

/// <summary>
/// The head parts (cosmetic heads) the player's units have got. The game registers it with the
/// save service; it keeps the saved list and writes it back unchanged.
/// </summary>
public class UnitsHeadPartsManager : SaveGame.ISaveable
{
    private const string SaveKey = "UnitsHeadParts.Parts";

    private static readonly UnitsHeadPartsManager instance = new UnitsHeadPartsManager();

    private readonly List<string> parts = new List<string>();

    public static UnitsHeadPartsManager Instance
    {
        get { return instance; }
    }

    /// <summary>
    /// The state of a new game, before any save is loaded.
    /// </summary>
    public void Init()
    {
        parts.Clear();
    }

    void SaveGame.ISaveable.OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
    {
        saverServer.SaveItem(SaveKey, string.Join(";", parts.ToArray()));
    }

    void SaveGame.ISaveable.CleanupBeforeOnLoad()
    {
        parts.Clear();
    }

    void SaveGame.ISaveable.OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer)
    {
        string saved;
        loaderServer.LoadItem(SaveKey, out saved, string.Empty);
        parts.AddRange(saved.Split(new[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries));
    }
}
