/// <summary>
/// Visitor over the parts of a <see cref="QuestReward"/> (see QuestReward.Handle): one call per
/// non-empty part.
/// </summary>
public interface IQuestRewardHandler
{
    void HandleRewardXP(int xp);

    void HandleRewardStamina(int stamina);

    void HandleRewardCurrency(InGameCurrencies currency, int count);

    void HandleRewardItem(CollectableItem item, int count);

    void HandleRewardCarPart(CarPartId part, int count);

    void HandlePacks(Shop.Box pack, int count);

    void HandleBuff(BuffManager.Type buff, int count);

    void HandlePaint(PaintManager.Paint paint);

    void HandleRandomItem(QuestReward.RandomElement e);

    void HandleRandomBuffs(int count);

    void HandleRandomPaints(int count);

    void HandleUnits(CreatureTemplate.CreatureType unit);
}
