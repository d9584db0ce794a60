/*
 * Turns a car name into a CarId; an unknown name logs a warning and gives None.
 */
using System;
using UnityEngine;

public static class CarUtils
{
    public static CarId GetCarIdFromString(string s)
    {
        try
        {
            return (CarId)Enum.Parse(typeof(CarId), s);
        }
        catch (ArgumentException)
        {
            Debug.LogWarning("Unknown car id: " + s);
            return CarId.None;
        }
    }
}
