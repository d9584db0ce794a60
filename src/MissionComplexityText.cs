/*
 * Label that shows a mission's localized complexity name in that complexity's color, with
 * alignment and outline color chosen by the screen format. The label and outline components are
 * taken from the same object in Awake.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class MissionComplexityText : MonoBehaviour
{
  private TextV2 complexityLabel;
  private OutlineV2 outline;

  private void Awake()
  {
    this.complexityLabel = this.gameObject.GetComponent<TextV2>();
    this.outline = this.gameObject.GetComponent<OutlineV2>();
  }

  public void SetActive(bool isOn)
  {
    this.gameObject.SetActive(isOn);
  }

  public void InitForMission(MissionInfo missionInfo, MissionComplexityText.Format format)
  {
    // Activation comes first because Unity runs Awake when an object is activated for the first
    // time, which assigns complexityLabel and outline before they are used below.
    this.SetActive(true);
    switch (format)
    {
      case MissionComplexityText.Format.EnterTheBattle:
        this.complexityLabel.alignment = TextAnchor.UpperLeft;
        this.outline.EffectColor = Colors.GrayOutlineText;
        break;
      case MissionComplexityText.Format.BattleMenus:
        this.complexityLabel.alignment = TextAnchor.UpperCenter;
        this.outline.EffectColor = Colors.DarkOutlineText;
        break;
      default:
        // Format.None and any other value not handled above end here.
        throw new Exception("Unexpected format for MissionComplexityText: " + (object) format);
    }
    // The key is "quest.complexity." followed by the complexity value's string form.
    this.complexityLabel.text = LocalizationManager.Instance.Get(string.Format("quest.complexity.{0}", (object) missionInfo.MissionComplexity));
    this.complexityLabel.color = (Color) Colors.MissionComplexitiesColors[missionInfo.MissionComplexity];
  }

  public enum Format
  {
    None,
    EnterTheBattle,
    BattleMenus,
  }
}
