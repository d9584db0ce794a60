/*
 * Holds weighted rules that turn a dying creature type into one of several replacement types. Load
 * reads them from a config dictionary, and TryConvert picks one target per call through
 * DropManager.GenerateDrop using the stored weights.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class OnDeadConversion {

	public const CreatureTemplate.CreatureType DefaultCreature = CreatureTemplate.CreatureType.None;

	/// <summary>
	/// Keyed by the source type; each value holds the target types and their integer weights.
	/// </summary>
	Dictionary<CreatureTemplate.CreatureType, ConversionData> config = new Dictionary<CreatureTemplate.CreatureType, ConversionData>();

	private class ConversionData {
    public ConversionData() {
      Chances = new Dictionary<CreatureTemplate.CreatureType, int>();
    }

    public Dictionary<CreatureTemplate.CreatureType, int> Chances { get; private set; }
  }

  public OnDeadConversion() {}

  /// <summary>
  /// The list key holds space-separated names; each name N points to key
  /// battleparam_onDeadConvertion_N, whose value must be three tokens, from, to and weight.
  /// Example: "z_naked z_puke 30" adds weight 30 for z_puke. Bad entries are skipped, the config is
  /// cleared first so a reload replaces it, and a missing list key leaves it empty.
  /// </summary>
  public OnDeadConversion Load(Dictionary<string, object> dict) {
    config.Clear();
    object charList;
    if (!dict.TryGetValue("battleparam_onDeadConvertion_List", out charList))
    {
      return this;
    }

    string[] chars = charList.ToString().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
    foreach (string toChar in chars)
    {
      object param;
      var key = "battleparam_onDeadConvertion_" + toChar;
      if (!dict.TryGetValue(key, out param))
      {
        Debug.LogWarning("Config key not found " + key);
        continue;
      }

      string[] tokens = param.ToString().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
      if (tokens.Length != 3)
      {
        Debug.LogWarning("Config. Tokens count != 3 at " + key);
        continue;
      }

      CreatureTemplate.CreatureType fromType;
      if (!CreatureTemplate.ParseUnit(tokens[0], out fromType, true))
      {
        continue;
      }

      CreatureTemplate.CreatureType toType;
      if (!CreatureTemplate.ParseUnit(tokens[1], out toType, true))
      {
        continue;
      }

      int chance;
      if (!int.TryParse(tokens[2], out chance))
      {
        Debug.LogWarning("Config. Weight parse failed " + key);
        continue;
      }

      if (!config.ContainsKey(fromType))
      {
        config.Add(fromType, new ConversionData());
      }

      // For a repeated from/to pair the first weight is kept.
      if (config[fromType].Chances.ContainsKey(toType))
      {
        Debug.LogWarning("Config. Detected dublicate of target convertion at " + key);
        continue;
      }

      config[fromType].Chances.Add(toType, chance);
    }

    return this;
  }

  /// <summary>
  /// Returns None when the type has no rules; otherwise targets and weights are passed to
  /// GenerateDrop by matching index.
  /// </summary>
  public CreatureTemplate.CreatureType TryConvert(CreatureTemplate.CreatureType creature) {
    if (!config.ContainsKey(creature) || config[creature].Chances.Count < 1)
    { 
      return CreatureTemplate.CreatureType.None;
    }

    ConversionData data = config[creature];
    var converted = DropManager.GenerateDrop<CreatureTemplate.CreatureType>(
      data.Chances.Count,
      (i) => data.Chances.ElementAt(i).Key,
      (i) => data.Chances.ElementAt(i).Value
    );

    return converted;
  }
}
