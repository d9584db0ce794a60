using UnityEngine;

/// <summary>
/// Where a battle object stands relative to the two bases. The clickable zone is the road between
/// the left base's right edge and the right base's left edge: the part of the field where the
/// player taps units and where units drop water.
/// </summary>
public static class PositionChecker
{
    /// <summary>
    /// Updates InClickableZone from the object's x. Entering the zone the first time is reported
    /// through Events.EnteredInClickableZone (the unit "appeared on the battlefield"). Before both
    /// bases exist nothing changes.
    /// </summary>
    public static void CheckBehaviourInClicableZoneLocating(CommonBehaviour behaviour)
    {
        // A unit appears once it has its creature (CommonUnitBehaviour.Creature's setter checks again).
        if (behaviour == null || (behaviour is CommonUnitBehaviour && behaviour.Creature == null))
        {
            return;
        }

        float left;
        float right;
        if (!TryGetClickableZone(out left, out right))
        {
            return;
        }

        float x = behaviour.transform.position.x;
        bool inZone = x >= left && x <= right;
        if (inZone == behaviour.InClickableZone)
        {
            return;
        }

        behaviour.InClickableZone = inZone;
        if (inZone && Events.Instance != null)
        {
            Events.Instance.EnteredInClickableZone(behaviour);
        }
    }

    /// <summary>
    /// True when the point lies within the base of the team: left of the left base's right edge for
    /// the left team, right of the right base's left edge for the right team. Other teams have no
    /// base.
    /// </summary>
    public static bool IsPointInsideBase(UnitTeam team, Vector3 point)
    {
        var controller = GameController.Instance;
        if (controller == null)
        {
            return false;
        }

        switch (team)
        {
            case UnitTeam.Left:
                return controller.LeftTeam != null && controller.LeftTeam.Base != null
                       && point.x <= controller.LeftTeam.Base.Right;
            case UnitTeam.Right:
                return controller.RightTeam != null && controller.RightTeam.Base != null
                       && point.x >= controller.RightTeam.Base.Left;
            default:
                return false;
        }
    }

    private static bool TryGetClickableZone(out float left, out float right)
    {
        left = 0f;
        right = 0f;
        var controller = GameController.Instance;
        if (controller == null || controller.LeftTeam == null || controller.RightTeam == null
            || controller.LeftTeam.Base == null || controller.RightTeam.Base == null)
        {
            return false;
        }

        left = controller.LeftTeam.Base.Right;
        right = controller.RightTeam.Base.Left;
        return true;
    }
}
