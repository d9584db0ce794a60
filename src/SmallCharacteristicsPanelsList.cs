/*
 * Holds an inspector-assigned array of small characteristic panels and exposes that same array for
 * reading.
 */
using UnityEngine;

public class SmallCharacteristicsPanelsList : MonoBehaviour
{
  [SerializeField]
  private SmallCharacteristicPanel[] panels;

  public SmallCharacteristicPanel[] Panels
  {
    get
    {
      return this.panels;
    }
  }
}
