/*
 * Stores one active discount: the chosen element, when it ends, the cooldown to apply afterwards
 * and whether it was seen. It converts to and from a JObject through a private data class for
 * saving.
 */
using System;
using Newtonsoft.Json.Linq;

public sealed class DiscountSaving : Discount.ISavingDiscount
{
    public DiscountSaving() { }

    public Discount.IElement    Element         { get; set; }
    public DateTime             ExpectedEnd     { get; set; }
    public TimeSpan             OnCompleteCooldown      { get; set; }

    public bool                 IsWatched       { get; set; }


    public JObject CreateJObject()
    {
        // Element must be set first. Its type name is saved next to its own serialized string so
        // that Load can recreate the right element class.
        var write = new JsonData();
		write.CurrentType = Element.DiscountType.ToString();
		write.CurrentData = Element.Serialize();
		write.ExpectedEnd = ExpectedEnd.Ticks;
		write.DiscountValue = Element.DiscountValue;
		write.OnCompleteCooldown = OnCompleteCooldown;
		write.IsViewed = IsWatched;
        return JObject.FromObject(write);
    }

    public void Load(JObject obj)
    {
        var read = obj.ToObject<JsonData>();
		// The saved type name is parsed back to an ElementType, and a fresh element is built and
		// then given its data and the saved discount value.
		var type = Discount.CreateElementByType((Discount.ElementType)Enum.Parse(typeof(Discount.ElementType), read.CurrentType));
		type.Load(read.CurrentData, read.DiscountValue);
        Element = type;
        ExpectedEnd = DateTime.FromBinary(read.ExpectedEnd);
        OnCompleteCooldown = read.OnCompleteCooldown;
        IsWatched = read.IsViewed;
    }

    /// <summary>
    /// Its property names become the JSON field names, so renaming one stops existing saved data
    /// from loading into it.
    /// </summary>
    private class JsonData
    {
        public JsonData() { }
        public string           CurrentType         { get; set; }
        public string           CurrentData         { get; set; }
        public long             ExpectedEnd         { get; set; }
        public int              DiscountValue       { get; set; }
        public TimeSpan         OnCompleteCooldown  { get; set; }

        public bool             IsViewed            { get; set; }
    }
}
