/*
 * Runs the value-pack discount cycle: one current pack at a time, each followed by a cooldown,
 * with items drawn from a config sequence. Only a map-load Process call does anything, and it also
 * needs a loaded save and a player level at or above the configured minimum. Process closes a
 * finished or unavailable pack, waits out the cooldown and then asks the sequence for the next
 * item, starting a new iteration of shown IDs when nothing is offered. CreateValuePackDiscount
 * skips the pack in favour of a fresh cooldown when a shop purchase happened after the last pack
 * started.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using static Discount;
using SaveGame;

public sealed class DiscountValuePackService : IService, ISaveable
{
    /// <summary>
    /// Value packs never request the aggressive banner; writes to this property are ignored.
    /// </summary>
    public bool RequireAgressiveBanner { get { return false; } set { /*Заглушка*/ } }
    ISequence SequenceValuePacks { get; set; }

    public ISavingDiscount Current { get; private set; }
    public HashSet<int> ShowedDiscountsIds_CurrentIteration { get; private set; }
    public DateTime LastDiscountStarted { get; private set; }
    public DateTime? CooldownCompleteDate { get; private set; }
    /// <summary>
    /// Value packs have no tiers, so the tier is always 0.
    /// </summary>
    public int CurrentTier { get { return 0; } }

    public ServiceTypes ServiceType { get { return ServiceTypes.ValuePack; } }

    DelegateISericeChanged onChanged = service => { };
    public event DelegateISericeChanged Changed
    {
        add { onChanged += value; }
        remove { onChanged -= value; }
    }

    public void ConfigClear()
    {
        SequenceValuePacks = null;
    }

    public bool ConfigLoad(Dictionary<string, object> dict, IConfigLoader configLoader)
    {
        SequenceValuePacks = configLoader.Load(dict, Sequence.ValuePack);

        return (SequenceValuePacks != null);
    }

    public void CleanupBeforeOnLoad()
    {
        Current = null;
        ShowedDiscountsIds_CurrentIteration = null;
        // MinValue means no pack has been started yet.
        LastDiscountStarted = DateTime.MinValue;
        CooldownCompleteDate = null;
    }

    public void OnLoad(ILoader loaderLocal, ILoader loaderServer)
    {

		DateTime cooldownComplete;
        if (loaderServer.LoadItem("DiscountManager.ValuePacksCooldownCompleteDate", out cooldownComplete))
        {
            Discount.Log("Loaded cooldown complete date");
            CooldownCompleteDate = cooldownComplete;
        }

        JObject jCurrent;
        if (loaderServer.LoadItem("DiscountManager.CurrentValuePack", out jCurrent))
        {
            Discount.Log("Loaded CurrentValuePack");
            Current = new DiscountSaving();
            Current.Load(jCurrent);
        }

        LastDiscountStarted = loaderServer.LoadItem("DiscountManager.LastValuePackDiscountStarted", DateTime.MinValue);
        var jDiscounts = loaderServer.LoadItem("DiscountManager.ShowedDiscountsIds_ValuePacks_CurrentIteration", new JArray());
        ShowedDiscountsIds_CurrentIteration = jDiscounts.ToObject<HashSet<int>>();

        // With neither a saved cooldown nor a saved pack, the cooldown is set to MinValue. The
        // first map-load Process then sees it as complete and may select a pack at once.
        if (!CooldownCompleteDate.HasValue && Current == null)
        {
            Discount.Log("Cooldown and current valuePack is null. Set cooldown complete as DateTime.MinValue");
            CooldownCompleteDate = DateTime.MinValue;
        }

        Discount.Log("Save loaded: " + ServiceType.ToString());
    }

    public void OnSave(ISaver saverLocal, ISaver saverServer)
    {
        if (CooldownCompleteDate != null)
            saverServer.SaveItem("DiscountManager.ValuePacksCooldownCompleteDate", CooldownCompleteDate.Value);

        if (Current != null)
            saverServer.SaveItem("DiscountManager.CurrentValuePack", Current.CreateJObject());

        // Unlike the cooldown and the current pack, the shown IDs and LastDiscountStarted are
        // written on every save.
        saverServer.SaveItem("DiscountManager.ShowedDiscountsIds_ValuePacks_CurrentIteration", JArray.FromObject(ShowedDiscountsIds_CurrentIteration));
        saverServer.SaveItem("DiscountManager.LastValuePackDiscountStarted", LastDiscountStarted);
    }

    public void Process(ProcessReasons reason, DateTime now)
    {
        if (reason != ProcessReasons.MapLoader)
            return;

        if (!SaveGameService.Instance.IsLoaded)
            throw new System.Exception("ProcessValuePack(): save is not loaded");

        Discount.Log("Processing valuePacks...");

        // Below the minimum level, both the current pack and the cooldown are cleared, and nothing
        // is selected in this call.
        if (RankStorage.Instance.PlayerLevel < WebConfigParams.Instance.ValuePacksMinRank)
        {
            Current = null;
            CooldownCompleteDate = null;
            Discount.Log("Too small player rank...");
            return;
        }

        if (Current != null)
        {
            if (!Current.Element.IsAvailable)
            {
                Discount.Log("Cooldown is no longer available. Removing discount...");
                RemoveValuePackInternal(now, TimeSpan.Zero);
            }
            else
            {
                bool inProgress = now < Current.ExpectedEnd;
                if (inProgress)
                {
                    Discount.Log("ValuePack in progress. Processing discounts complete.");
                    return;
                }

                Discount.Log("Cooldown complete. Removing valuePack...");
                // The pack is closed as of ExpectedEnd, so its cooldown counts from that time:
                // ExpectedEnd 10:00 plus a 6h cooldown gives 16:00 even when this runs at 11:00.
                RemoveValuePackInternal(Current.ExpectedEnd, Current.OnCompleteCooldown);
            }
        }


        // A null cooldown date counts as not complete here, unlike in the shop-bundle service.
        bool isCooldownComplete = CooldownCompleteDate.HasValue && now >= CooldownCompleteDate.Value;
        if (!isCooldownComplete)
        {
            Discount.Log("Cooldown in progress. Processing valuePacks complete.");
            return;
        }

        var availableForSelect = SequenceValuePacks.GetAvailableForSelect(this);
        if (availableForSelect.Any())
        {
            var discount = SequenceValuePacks.SelectNext(this, availableForSelect, SelectNextReasons.Default);
            CreateValuePackDiscount(discount, now);
            Discount.Log("Selected discount from valuePack sequence. Processing valuePacks complete.");
            return;
        }

        // With no shown IDs there is nothing to reset, so the call stops without a pack.
        if(ShowedDiscountsIds_CurrentIteration.Count < 1)
        {
            Discount.Log("Nothing to show. ShowedDiscountsIds_ValuePacks_CurrentIteration is empty. Processing discounts complete.");
            return;
        }

        // Starts a new iteration: the shown IDs are cleared and GetAvailableForSelect, which
        // receives this service, is called again. If it still offers nothing, no pack is created.
        ShowedDiscountsIds_CurrentIteration.Clear();
        availableForSelect = SequenceValuePacks.GetAvailableForSelect(this);
        if (availableForSelect.Any())
        {
            var discount = SequenceValuePacks.SelectNext(this, availableForSelect, SelectNextReasons.Default);
            CreateValuePackDiscount(discount, now);
            Discount.Log("Selected discount from valuePack sequence. Processing valuePacks complete.");
            return;
        }
        
    }

    /// <summary>
    /// Starts the chosen pack unless Shop.Instance.LastPurchaseDateTime is later than
    /// LastDiscountStarted.
    /// </summary>
    void CreateValuePackDiscount(ISequenceItem discount, DateTime now)
    {
        Discount.Log("Creating valuePack by: " + discount.ToString());

        // After such a purchase, the pack is skipped: its OnCompleteCooldown starts from now, no
        // ID is recorded and Changed is not raised. LastDiscountStarted becomes MaxValue, which no
        // purchase time can exceed, so the next selection takes the else branch.
        if (Shop.Instance.LastPurchaseDateTime > LastDiscountStarted)
        {
            LastDiscountStarted = DateTime.MaxValue;
            CooldownCompleteDate = now + discount.OnCompleteCooldown;
            Current = null;
        }
        else
        {
            Current = discount.CreateSavingDiscount(now);
            LastDiscountStarted = now;
            CooldownCompleteDate = null;

            if (!ShowedDiscountsIds_CurrentIteration.Contains(discount.ID))
                ShowedDiscountsIds_CurrentIteration.Add(discount.ID);

            onChanged.Invoke(this);
        }

            
    }

     /// <summary>
     /// Requires a current pack. Sets the cooldown end to cancelTime plus cooldown, logs it, then
     /// clears the pack and raises Changed.
     /// </summary>
     void RemoveValuePackInternal(DateTime cancelTime, TimeSpan cooldown)
    {
        if (Current == null)
            throw new System.Exception("Failed to remove discount, because current discount is null");

        CooldownCompleteDate = cancelTime + cooldown;
        Discount.Log("Removing valuePack: " + Current.Element.ToString() + "; Cooldown complete at: " + CooldownCompleteDate.Value.ToShortDateString() + " " + CooldownCompleteDate.Value.ToShortTimeString());
        Current = null;
        onChanged.Invoke(this);
    }

    /// <summary>
    /// Ends the current pack early, with its own cooldown measured from now, and then calls
    /// Process. Current must be set, because its OnCompleteCooldown is read.
    /// </summary>
    public void RemoveCurrentValuePack(DateTime now)
    {
        Discount.Log("Requested valuePack remove");
        RemoveValuePackInternal(now, Current.OnCompleteCooldown);
        Process(ProcessReasons.None, now);
    }
}
