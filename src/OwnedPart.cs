/*
 * Represents one owned copy of a car part: its id, the car and position it is equipped at, and
 * whether the player has seen it. New instances start unequipped and new. LoadFromString and
 * SaveToString convert it to and from a space-separated line.
 */
using UnityEngine;

public class OwnedPart
{
    public const int NoPositionID = -1;

    public OwnedPart(CarPartId partId)
    {
        Id = partId;
        SetNoCar();
        IsNew = true;
    }

    public CarPartId Id { get; private set; }
    public CarId UsedInCar { get; private set; }
    public int PositionID { get; private set; } // Position id on the bus.
    /// <summary>
    /// True when player gets part and didnt check it yet. When check part we have to set it to false
    /// </summary>
    public bool IsNew { get; private set; }

    public CarPartCategory Category
    {
        get
        {
            return CarPartsManager.GetCategory(Id);
        }
    }

    public CarPartsManager.CarPartInfo Info
    {
        get
        {
            return CarPartsManager.Instance.GetCarPartInfo(Id, false);
        }
    }

    /// <summary>
    /// Expects "Id Car Position" with an optional IsNew field. An unknown part id, or a missing or
    /// non-numeric position, logs an error and returns null. An unknown car name becomes
    /// CarId.None. Without a fourth field IsNew is false; with one, it is true only for "1".
    /// </summary>
    public static OwnedPart LoadFromString(string s)
    {
        string[] p = s.Split(' ');
        CarPartId partId = CarPartId.None;
        if (!CarPartsManager.ParsePart(p[0], out partId))
        {
            Debug.LogError("Owned car part failed to parse CarPartId. String: " + p[0] + ". Ignore this message if this part was removed.");
            return null;
        }
        CarId usedInCar = CarUtils.GetCarIdFromString(p[1]);
        int positionId = NoPositionID;
        try
        {
            positionId = System.Convert.ToInt32(p[2]);
        }
        catch (System.Exception e)
        {
            Debug.LogError("Failed to load owned car part (position id expected): " + e.Message + "; Loaded string: " + s + ". Ignore this message on first load after slots logic added.");
            return null;
        }

        OwnedPart ownedPart = new OwnedPart(partId);
        ownedPart.UsedInCar = usedInCar;
        ownedPart.PositionID = positionId;
        ownedPart.IsNew = false;
        if (p.Length >= 4)
        {
            ownedPart.IsNew = "1".Equals(p[3]);
        }
        return ownedPart;
    }

    public void RenoveNew()
    {
        IsNew = false;
    }

    public override string ToString()
    {
        return string.Format("OwnedPart: {0}; UsedInCar: {1}; PositionID: {2}; IsNew: {3}", this.Id, this.UsedInCar, this.PositionID, this.IsNew);
    }

    public string SaveToString()
    {
        string isNew = IsNew ? "1" : "0";
        // An unequipped part that is still new saves as its id, then None, then -1, then 1.
        return Id.ToString() + " " + UsedInCar.ToString() + " " + PositionID.ToString() + " " + isNew;
    }

    public void SetToCar(CarId car, int positionID)
    {
        UsedInCar = car;
        PositionID = positionID;
    }

    public void SetNoCar()
    {
        UsedInCar = CarId.None;
        PositionID = NoPositionID;
    }
}
