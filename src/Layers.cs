/*
 * Looks up the indices of named layers once, when the class is first used, and combines the six
 * character layers into one bitmask.
 */
using UnityEngine;

public static class Layers
{ 
  /// <summary>
  /// Each index is read from the project's layer settings, and a name not defined there yields -1.
  /// </summary>
  public static readonly int LayerDefault             = LayerMask.NameToLayer("Default");
  public static readonly int LayerLeftTeamVictim      = LayerMask.NameToLayer("LeftTeamVictim");
  public static readonly int LayerRightTeamVictim     = LayerMask.NameToLayer("RightTeamVictim");
  public static readonly int LayerLeftTeamAttacker    = LayerMask.NameToLayer("LeftTeamAttacker");
  public static readonly int LayerRightTeamAttacker   = LayerMask.NameToLayer("RightTeamAttacker");
  public static readonly int LayerAllAttacker         = LayerMask.NameToLayer("AllAttacker");
  public static readonly int LayerNeutralVictim       = LayerMask.NameToLayer("NeutralVictim");
  public static readonly int LayerFxEffects            = LayerMask.NameToLayer("FxEffects");
  public static readonly int LayerGUI             = LayerMask.NameToLayer("GUI");

  /// <summary>
  /// Each layer index becomes one bit, so layer 8 adds 1 &lt;&lt; 8 = 256, and a mask test matches
  /// any of these six layers.
  /// </summary>
  public static readonly int LayerMaskHumansAndZombies = (1 << LayerLeftTeamAttacker) | (1 << LayerLeftTeamVictim)
                                                         | (1 << LayerRightTeamAttacker) | (1 << LayerRightTeamVictim)
                                                         | (1 << LayerAllAttacker) | (1 << LayerNeutralVictim);
}
