/*
 * Tracks a unit's HP and a shield that absorbs damage before HP. Subtract, Restore and
 * RestoreFullShield each raise Changed, and Subtract also raises Subtracted for a non-zero amount,
 * so listeners can redraw or react to hits.
 */
using System;
using UnityEngine;

public class HealthPoints
{
   public enum ValueType
   {
      None,
      HP,
      Shield
   }

   /// <summary>
   /// HP starts full but the shield starts empty; RestoreFullShield fills it.
   /// </summary>
   public HealthPoints(int max, int shieldMax = 0)
   {
      this.Max = max;
      this.Current = max;
      this.ShieldMax = shieldMax;
      this.ShieldCurrent = 0;
   }

   /// <summary>
   /// Both events start with an empty handler, so they can be raised without a null check.
   /// </summary>
   public event Action Changed = delegate { };
   public event Action Subtracted = delegate { };

   /// <summary>
   /// Max can be changed from outside without clamping Current. That is why IsMax tests &gt;= and
   /// why Restore can lower Current.
   /// </summary>
   public int Max
   {
      get;
      set;
   }

   public int Current
   {
      get;
      private set;
   }

   public int ShieldCurrent
   {
      get;
      private set;
   }

   public int ShieldMax
   {
      get;
      private set;
   }

   public int Total
   {
      get
      {
         return ShieldCurrent + Current;
      }
   }

   /// <summary>
   /// Only HP counts here: a unit with shield left but Current 0 is empty.
   /// </summary>
   public bool IsEmpty
   {
      get
      {
         return this.Current == 0;
      }
   }

   public bool IsMax
   {
      get
      {
         return this.Current >= this.Max;
      }
   }

   /// <summary>
   /// Max 0 gives 0 instead of dividing by zero; the percent and shield fractions use the same
   /// guard.
   /// </summary>
   public float CurrentInFraction
   {
      get
      {
         if (this.Max != 0)
         {
            return (float)this.Current / (float)this.Max;
         }
         return 0f;
      }
   }

   public float CurrentInPercent
   {
      get
      {
         if (this.Max != 0)
         {
            return (float)this.Current / (float)this.Max * 100f;
         }
         return 0f;
      }
   }

   public float ShieldCurrentInFraction
   {
      get
      {
         if (this.ShieldMax != 0)
         {
            return (float)this.ShieldCurrent / (float)this.ShieldMax;
         }
         return 0f;
      }
   }

   /// <summary>
   /// Damage hits the shield first. Without pastShield, any excess beyond the shield is lost, and
   /// HP drops only when the shield is already empty. Current never goes below 0. A critical hit is
   /// already doubled by the caller; isCritical does not change the amount.
   /// </summary>
   public void Subtract(int val, bool pastShield = false, bool isCritical = false)
   {
      if (val < 0)
      {
         throw new ArgumentException("Subtract val");
      }
      if (this.ShieldCurrent > 0)
      {
         // Example: shield 5, val 8. The shield drops to 0; with pastShield the remaining 3 come
         // off HP, and without it they are lost.
         int num = Math.Min(val, this.ShieldCurrent);
         this.ShieldCurrent -= num;
         if (pastShield)
         {
            val -= num;
            this.Current -= Mathf.Min(val, this.Current);
         }
      }
      else
      {
         this.Current -= Mathf.Min(val, this.Current);
      }
      // val is only reduced by the shield part when pastShield is set. Subtracted therefore fires
      // for any non-zero request, even one that changed nothing because HP was already 0.
      if(val != 0)
         Subtracted();
      Changed();
   }

   public void Restore(int val)
   {
      if (val < 0)
      {
         throw new ArgumentException("Restore val");
      }
      // Adds at most the missing HP: Max 100, Current 90 and val 20 add 10. If Current is above a
      // lowered Max, the difference is negative and Current drops to Max.
      this.Current += Mathf.Min(val, this.Max - this.Current);
      Changed();
   }

   public void RestoreFullShield()
   {
      this.ShieldCurrent = this.ShieldMax;
      Changed();
   }

   /// <summary>
   /// ValueType.None throws in this lookup and the next two.
   /// </summary>
   public int GetMaxValue(ValueType valueType)
   {
      switch (valueType)
      {
         case ValueType.HP:
            return this.Max;
         case ValueType.Shield:
            return this.ShieldMax;
         default:
            throw new Exception("GetCurrentValue(): Unexpected value type in health points: " + valueType);
      }
   }

   public int GetCurrentValue(ValueType valueType)
   {
      switch (valueType)
      {
         case ValueType.HP:
            return this.Current;
         case ValueType.Shield:
            return this.ShieldCurrent;
         default:
            throw new Exception("GetCurrentValue(): Unexpected value type in health points: " + valueType);
      }
   }

   public float GetCurrentInFraction(ValueType valueType)
   {
      switch (valueType)
      {
         case ValueType.HP:
            return this.CurrentInFraction;
         case ValueType.Shield:
            return this.ShieldCurrentInFraction;
         default:
            throw new Exception("GetCurrentInFraction(): Unexpected value type in health points: " + valueType);
      }
   }
}
