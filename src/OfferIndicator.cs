/*
 * Shows a "New!" badge, instantiated from a prefab under this transform, while checking is on and
 * the creature still counts as a new human unit. CheckText compares whether the badge should exist
 * with whether it does, creates or destroys it, then sets its text. While enabled it rechecks
 * whenever that unit is shown for the first time, and disabling destroys the badge.
 */
using UnityEngine;

public class OfferIndicator : MonoBehaviour
{
  [SerializeField]
  private GameObject prefab;
  [SerializeField]
  private bool textIsDiscount = true;
  private GameObject instance;
  private CreatureTemplate.CreatureType creature;
  private TextV2 discount;
  private bool checkNewUntits;

  public void Init(CreatureTemplate.CreatureType creature, bool checkNewUntits = false)
  {
    this.creature = creature;
    this.checkNewUntits = checkNewUntits;
    this.CheckText();
  }

  private void OnEnable()
  {
    UnitsManager.Instance.UnitShowedFirstTime += new System.Action<CreatureTemplate.CreatureType>(this.OnUnitShowedFirstTime);
    this.CheckText();
  }

  private void OnDisable()
  {
    UnitsManager.Instance.UnitShowedFirstTime -= new System.Action<CreatureTemplate.CreatureType>(this.OnUnitShowedFirstTime);
    this.DeleteInstance();
  }

  private void OnUnitShowedFirstTime(CreatureTemplate.CreatureType unitID)
  {
    if (!this.checkNewUntits || unitID != this.creature)
      return;
    this.CheckText();
  }

  private void CheckText()
  {
    bool flag1 = this.checkNewUntits && UnitsManager.Instance.IsNewHumanUnit(this.creature);
    bool flag2 = (UnityEngine.Object) this.instance != (UnityEngine.Object) null;
    // When the need and the existing state agree, only the text is refreshed; otherwise the badge
    // is created when needed or removed when not.
    if (flag1 == flag2)
    {
      this.CheckText(flag1);
    }
    else
    {
      if (flag1)
      {
        this.instance = Object.Instantiate<GameObject>(this.prefab);
        this.instance.transform.SetParent(this.transform, false);
        // discount stays null when textIsDiscount is false, so the text overload leaves the
        // badge's text alone.
        if (this.textIsDiscount)
          this.discount = this.instance.GetComponentInChildren<TextV2>();
        this.CheckText(flag1);
      }
      else
        this.DeleteInstance();
    }
  }

  private void CheckText(bool appearByNewUnit)
  {
    if ((UnityEngine.Object) this.discount == (UnityEngine.Object) null)
      return;
    if (appearByNewUnit)
    {
      this.discount.text = "New!";
    }
    else
    {
      this.discount.text = string.Empty;
    }
  }

  private void DeleteInstance()
  {
    // The reference is cleared along with the instance so the text overload stops writing to a
    // destroyed label.
    this.discount = (TextV2) null;
    Object.Destroy((Object) this.instance);
    this.instance = (GameObject) null;
  }
}
