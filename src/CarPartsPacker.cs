using System.Collections.Generic;

/// <summary>
/// Packs a part id into one byte as a block index per category plus the offset inside that
/// category.
/// </summary>
public static class CarPartsPacker
{
    /// <summary>
    /// Each category gets 20 byte values, so a category may hold at most 20 parts and about 12
    /// categories fit in a byte.
    /// </summary>
    private const int MaxPartsPerCategory = 20; //this const is used to avoid errors when adding new parts

    // pack car parts:
    // car parts may be added in game updates, so their IDs should not be permanent - total number of them must be passed with logs
    // byte size of IDs is limited, so we need to return some constants if packing into one byte is not possible
    // to solve this, we are going to base IDs not at the start of files, but on categories

    private class PackInfo
    {
        public PackInfo(CarPartId firstPart, CarPartId partEnd, byte firstPartPackedIndex)
        {
            FirstPart = firstPart;
            PartEnd = partEnd;
            FirstPartPackedIndex = firstPartPackedIndex;
        }

        public CarPartId FirstPart { get; private set; }
        public CarPartId PartEnd { get; private set; }
        public byte FirstPartPackedIndex { get; private set; }
    }

    // index = category, property = min limit of ID used in category, value = index where packed IDs start 
    private static List<PackInfo> packInfos;

    /// <summary>
    /// Built lazily by walking CarPartId in value order; each meta id closes the current category,
    /// which must therefore follow its parts in the enum.
    /// </summary>
    private static List<PackInfo> GetPackInfos()
    {
        if (packInfos == null)
        {
            packInfos = new List<PackInfo>();
            var parts = (CarPartId[])System.Enum.GetValues(typeof(CarPartId));
            var firstPart = CarPartId.None;
            // Starts at 1 so byte 0 stays free for None.
            byte nextPartPackIndex = 1;
            // Starts at 1 to skip the first enum value, taken here to be None.
            for(int i = 1; i < parts.Length; ++i)
            {
                var partId = parts[i];
                if (CarPartsManager.IsMetaPartId(partId))
                {
                    packInfos.Add(new PackInfo(firstPart, partId, nextPartPackIndex));
                    nextPartPackIndex += MaxPartsPerCategory;
                    firstPart = CarPartId.None;
                }
                else
                {
                    if (firstPart == CarPartId.None)
                    {
                        firstPart = partId;
                    }
                }
            }
        }
        return packInfos;
    }

    // currently we are using only bytes, real size is unknown when we pass CarParts
    public static byte PackCarPartIdToByte(CarPartId partId)
    {
        var packInfos = GetPackInfos();
        foreach(PackInfo pack in packInfos)
        {
            if (partId < pack.PartEnd)
            {
                // E.g. with block start 21 and first part 100, part 103 packs to 24.
                int startIndex = (int)pack.FirstPart - pack.FirstPartPackedIndex;
                return (byte)((int)partId - startIndex);
            }
        }
        throw new System.Exception("invalid partID: " + partId.ToString());
    }

    public static CarPartId UnpackCarPartIdFromByte(byte b)
    {
        //use zero for "CarPartId.None", it is invalid anyway, and zero is value that can be accidentally passed by poor programmer
        if (b == 0)
        {
            return CarPartId.None;
        }

        var packInfos = GetPackInfos();
        // E.g. byte 24 gives block (24-1)/20 = 1, and 24 + (100-21) gives id 103.
        int partIndex = (b - 1) / MaxPartsPerCategory;
        if (partIndex >= packInfos.Count)
        {
            return CarPartId.None;
        }
        
        PackInfo info = packInfos[partIndex];

        int indexToIdCorrection = (int)info.FirstPart - info.FirstPartPackedIndex;
        return (CarPartId)((int)b + indexToIdCorrection);
    }
}
