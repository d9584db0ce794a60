/*
 * Tracks which paints are unlocked, which one is selected, and how many random unlocks are held in
 * reserve, and keeps the first two and a new-paint flag in the server save. One static instance is
 * built when the type loads; its constructor locks every paint but yellow and selects yellow. Init
 * must be called to hook save loading and shop bundle purchases, both of which unlock paints
 * bought through bundles. Random unlocks go reserve-then-unlock: TryReserveToUnlock caps a count
 * against the usual locked paints, and UnlockPaint with reserved true uses up one. PaintsChanged
 * can be held back between Suspend and Resume, then fires once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

public class PaintManager : SaveGame.ISaveable
{
    public enum Paint
    {
        /// <summary>
        /// Sentinel outside the unlock dictionary; the Current setter and UnlockPaint reject it,
        /// and TotalPaintsNumber leaves it out of the count.
        /// </summary>
        none = -1,
        yellow,
        blue,
        deepBlue,
        gray,
        olive,
        red,
        black,
        military,
        circus,
        christmas,
        specops,
        heist,
        retroRed,
        retroSchool
    }

    /// <summary>
    /// Starts with an empty handler so PaintsChanged() can be invoked without a null check.
    /// </summary>
    public event Action PaintsChanged = () => { };

    /// <summary>
    /// The initializer runs Cleanup, which sets Current, which touches PVPManager.Instance, so that
    /// manager must be usable when this type first initializes.
    /// </summary>
    private static PaintManager instance = new PaintManager();
    public const Paint Default = Paint.yellow;
    private const string SavablePrefix = "PaintManager.";
    private Dictionary<Paint, bool> paintsUnlockData;
    private Paint current;
    /// <summary>
    /// Usual locked paints already promised to pending random unlocks; subtracted from the locked
    /// count when reporting or reserving more.
    /// </summary>
    private int reservedToUnlock;
    private bool eventPaintsChangedIsSuspended;
    private bool eventPaintsChangedWillRaiseOnResume;

    public PaintManager()
    {
        Cleanup();
    }

    public static PaintManager Instance
    {
        get { return instance; }
    }

    public static int TotalPaintsNumber
    {
        // Subtracts one for none, so the 14 enum values give 13.
        get { return Enum.GetValues(typeof(Paint)).Length - 1; }
    }

    public Paint Current
    {
        get { return current; }
        set
        {
            if (value == Paint.none)
                throw new InvalidOperationException("Trying to set paint = None. Unexpected value. Abort.");

            // Reading the dictionary here relies on Cleanup having filled it before it sets
            // Current.
            if (paintsUnlockData != null && paintsUnlockData[value] == false)
                throw new InvalidOperationException("Setting locked paint as current will be rejected. Paint: " + value);

            current = value;
            // Flags the deck for sending on every assignment, even when the value is unchanged.
            PVPManager.Instance.NeedSendDeck = true;
        }
    }

    public IEnumerable<Paint> UnlockedPaints
    {
        get { return paintsUnlockData.Where(p => p.Value).Select(p => p.Key); }
    }

    public IEnumerable<Paint> LockedPaints
    {
        get { return paintsUnlockData.Where(p => !p.Value).Select(p => p.Key); }
    }

    public bool HaveNewPaint { get; set; }

    public static string SpriteName(Paint paint)
    {
        if (paint == Paint.none)
        {
            throw new InvalidOperationException("Trying to get sprite name for Paint.none");
        }

        return "paint_" + paint;
    }

    public static bool IsUsualPaint(Paint paint)
    {
        // Only usual paints, those not sold in a shop bundle and not christmas, can be drawn as
        // random unlocks.
        return Shop.Instance.HaveShopBundleWithPaint(paint) == false && paint != Paint.christmas;
    }

    public static bool ParsePaint(string unparsed, out Paint paint)
    {
        paint = Paint.none;
        try
        {
            // On failure paint stays none and false is returned, so callers can skip bad entries.
            paint = (Paint) Enum.Parse(typeof (Paint), unparsed);
        }
        catch (ArgumentException)
        {
            Debug.LogWarning("Can't parse paint type. String: " + unparsed);
            return false;
        }

        return true;
    }

    public void Init()
    {
        // Save loading and bundle purchases both lead to CheckPaintsUnlockedByShopBundles.
        SaveGame.SaveGameService.Instance.LoadedMultiple += OnSaveGameLoaded;
        Shop.Instance.ShopBundleBought += OnShopBundleBought;
    }

    public bool IsPaintUnlocked(Paint paint)
    {
        // none is never a key, so passing it throws KeyNotFoundException.
        return paintsUnlockData[paint];
    }

    private bool IsUsualLockedPaint(Paint paint)
    {
        if (paintsUnlockData[paint])
            return false;

        if (IsUsualPaint(paint) == false)
            return false;

        return true;
    }

    private void Cleanup()
    {
        paintsUnlockData = new Dictionary<Paint, bool>();
        foreach (Paint paint in Enum.GetValues(typeof(Paint)))
        {
            if (paint == Paint.none)
                continue;

            paintsUnlockData[paint] = false;
        }
        
        // Yellow is unlocked before Current is set, so the setter's lock check passes.
        paintsUnlockData[Paint.yellow] = true;
        Current = Paint.yellow;
    }

    public void SuspendEventPaintsChanged()
    {
        eventPaintsChangedIsSuspended = true;
    }

    private void RaisePaintsChangedEvent()
    {
        // While suspended, only a pending flag is set, so three unlocks during a suspension
        // produce one event on resume.
        if (eventPaintsChangedIsSuspended)
            eventPaintsChangedWillRaiseOnResume = true;
        else
            PaintsChanged();
    }

    public void ResumeEventPaintsChanged()
    {
        // Resuming when not suspended does nothing and fires nothing.
        if (eventPaintsChangedIsSuspended == false)
        {
            return;
        }

        eventPaintsChangedIsSuspended = false;
        if (eventPaintsChangedWillRaiseOnResume)
        {
            eventPaintsChangedWillRaiseOnResume = false;
            PaintsChanged();
        }
    }

    public Paint UnlockPaint(Paint toUnlock, bool reserved, bool raiseEvent = true)
    {
        Debug.LogFormat("UnlockPaint {0}, reserved {1}", toUnlock, reserved);
        if (toUnlock == Paint.none)
            throw new InvalidOperationException("Cant unlock paint = None");

        if (paintsUnlockData == null)
            throw new InvalidOperationException("Cant unlock paint while paint dictionary = null. Paint: " + toUnlock);

        // Returns before the reserve is adjusted, so a reserved unlock of an already unlocked
        // paint keeps its reservation.
        if (paintsUnlockData[toUnlock])
        {
            Debug.LogWarning("Paint already unlocked, paint: " + toUnlock);
            return Paint.none;
        }

        paintsUnlockData[toUnlock] = true;
        HaveNewPaint = true;
        if (reserved)
            reservedToUnlock--;
        // Runs after the dictionary is updated, so the paint stays unlocked when this throws; the
        // count is clamped to zero first.
        if (reservedToUnlock < 0)
        {
            reservedToUnlock = 0;
            throw new InvalidOperationException("Detected reserved paint < 0, paint: " + toUnlock);
        }

        if (raiseEvent)
            RaisePaintsChangedEvent();
        return toUnlock;
    }

    public Paint GetRandomPaintForUnlock(DropManager.RandomSeed seed, IEnumerable<Paint> exclude)
    {
        // Candidates are usual locked paints minus the exclusions, without subtracting
        // reservations; e.g. 5 candidates with 2 excluded leaves 3, and DropManager picks the
        // index from the seed.
        IEnumerable<KeyValuePair<Paint, bool>> candidates = paintsUnlockData.Where(c => IsUsualLockedPaint(c.Key));
        if (exclude != null)
        {
            candidates = candidates.Where(c => !exclude.Contains(c.Key));
        }
        var lockedPaints = candidates.ToList();
        if (lockedPaints.Count < 1)
            throw new InvalidOperationException("GetRandomPaintForUnlock. Haven't paints");
        int randIndex = DropManager.Instance.RandomInt(0, lockedPaints.Count, seed);
        return lockedPaints[randIndex].Key;
    }

    private void OnSaveGameLoaded()
    {
        // On load, unlocks happen without raising PaintsChanged.
        CheckPaintsUnlockedByShopBundles(false);
    }

    private void OnShopBundleBought(Shop.ShopBundleType bundle)
    {
        CheckPaintsUnlockedByShopBundles();
    }

    private void CheckPaintsUnlockedByShopBundles(bool raiseEvent = true)
    {
        // ToList takes a snapshot first, since UnlockPaint changes the dictionary that
        // LockedPaints enumerates lazily, and changing it mid-enumeration would throw.
        List<Paint> unlockPaints = LockedPaints.Where(p => Shop.Instance.PaintBoughtByShopBundle(p)).ToList();
        foreach (var paint in unlockPaints)
        {
            UnlockPaint(paint, false, raiseEvent);
        }
    }

    public int GetRandomPaintsCountReadyToUnlock()
    {
        var lockedPaints = paintsUnlockData.Where(c => IsUsualLockedPaint(c.Key));
        // Can be negative when reservations exceed the locked count, e.g. 2 locked and 3 reserved
        // gives -1.
        return lockedPaints.Count() - reservedToUnlock;
    }

    public int TryReserveToUnlock(int count)
    {
        if (paintsUnlockData == null)
        {
            Debug.LogError("Cant reserve paint while paint dictionary = null");
            return 0;
        }

        var lockedPaints = paintsUnlockData.Where(c => IsUsualLockedPaint(c.Key));

        // E.g. 6 usual locked and 4 reserved gives 2 available; a request for 5 is cut to 2, the
        // reserve becomes 6, and 2 is returned.
        int availableLockedPaints = lockedPaints.Count() - reservedToUnlock;
        if(availableLockedPaints < 0)
        {
            Debug.LogErrorFormat("Detected that reserved to unlock [{0}] > locked count [{1}]", reservedToUnlock, lockedPaints.Count());
            availableLockedPaints = 0;
        }

        if (count > availableLockedPaints)
            count = availableLockedPaints;

        reservedToUnlock += count;
        return count;
    }

    public void CancelReserve(int count)
    {
        reservedToUnlock -= count;
        if(reservedToUnlock < 0)
        {
            // The message adds count back to show the value held before the subtraction.
            throw new InvalidOperationException(string.Format("Unreserved too much paint ({0}), reservedToUnlock was {1}", count, reservedToUnlock + count));
        }
    }

    public void CleanupBeforeOnLoad()
    {
        Cleanup();
    }

    public void OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer)
    {
        // Only the server loader is read; the value is a semicolon-separated list of paint names,
        // and names that fail to parse are skipped.
        string unlocked = loaderServer.LoadItem(SavablePrefix + "Unlocked", string.Empty);
        string[] unlockedParsed = unlocked.Split(new string[]{";"}, StringSplitOptions.RemoveEmptyEntries);
        foreach (var unparsedPaint in unlockedParsed)
        {
            Paint paint = Paint.none;
            if(ParsePaint(unparsedPaint, out paint))
            {
                paintsUnlockData[paint] = true;
            }
        }

        // Yellow stays unlocked even if the saved list leaves it out.
        paintsUnlockData[Paint.yellow] = true;

        Paint paint_current = Paint.none;
        string unparsedCurrent = loaderServer.LoadItem(SavablePrefix + "Current", Paint.yellow.ToString());
        if(ParsePaint(unparsedCurrent, out paint_current) == false)
        {
            paint_current = Paint.yellow;
        }
        // A saved current paint that is locked falls back to yellow rather than letting the setter
        // throw.
        if(paintsUnlockData[paint_current])
            Current = paint_current;
        else
            Current = Paint.yellow;

        HaveNewPaint = loaderServer.LoadItem(SavablePrefix + "HaveNewPaint", false);
    }

    public void OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
    {
        // Locked paints become empty strings and leave runs like ";;" in the list, which
        // RemoveEmptyEntries drops on load.
        string unlocked = string.Join(";", paintsUnlockData.Select(p => p.Value ? p.Key.ToString() : string.Empty).ToArray());
        saverServer.SaveItem(SavablePrefix + "Unlocked", unlocked);
        saverServer.SaveItem(SavablePrefix + "Current", Current.ToString());
        saverServer.SaveItem(SavablePrefix + "HaveNewPaint", HaveNewPaint);
    }
}
