/// <summary>
/// Carries the settings a zombiepedia page is initialized from; every property starts at None, zero
/// or false, so callers set only what they need, and ToString formats all five for logging.
/// </summary>
public class ZombiepediaInitInfo
{
	public ZombiepediaMenu.PageSideType PageSide { get; set; }

	public CreatureTemplate.CreatureType UnitType { get; set; }

	public ZombiepediaPageContent.ContentType ContentType { get; set; }

	public int PageNumber { get; set; }

	public bool DebugFlag { get; set; }

	public ZombiepediaInitInfo()
	{
		PageSide = ZombiepediaMenu.PageSideType.None;
		UnitType = CreatureTemplate.CreatureType.None;
		ContentType = ZombiepediaPageContent.ContentType.None;
		PageNumber = 0;
		DebugFlag = false;
	}

	public override string ToString()
	{
		return string.Format("Side: {0}; Unit: {1}; Content: {2}; Page: {3}; Debug: {4}", PageSide, UnitType, ContentType, PageNumber, DebugFlag);
	}
}
