/// <summary>
/// Base of an AoE effect: a template holds its effects, and every zone made from the template
/// calls them on its events (init, targets found, a target entering, an event, destroy). An effect
/// is shared by all zones of its template, so it keeps no zone state.
/// </summary>
public abstract class AoeEffectEvents
{
    private readonly AoeOptions<Aoe.EffectOption> options = new AoeOptions<Aoe.EffectOption>();

    public AoeOptions<Aoe.EffectOption> Options
    {
        get { return options; }
    }

    /// <summary>
    /// Hooks the effect to a zone until the zone unsubscribes (when it is destroyed).
    /// </summary>
    public void Subscribe(AoeObject aoe)
    {
        aoe.InitComplete += OnInit;
        aoe.Destroying += OnDestroy;
        aoe.TargetAppeared += OnTargetAppeared;
        aoe.TargetsUpdated += OnTargetsUpdated;
        aoe.EventRaised += OnEventRaised;
        aoe.Unsubscribe += Unsubscribe;
    }

    private void Unsubscribe(AoeObject aoe)
    {
        aoe.InitComplete -= OnInit;
        aoe.Destroying -= OnDestroy;
        aoe.TargetAppeared -= OnTargetAppeared;
        aoe.TargetsUpdated -= OnTargetsUpdated;
        aoe.EventRaised -= OnEventRaised;
        aoe.Unsubscribe -= Unsubscribe;
    }

    protected virtual void OnInit(AoeObject aoe)
    {
    }

    protected virtual void OnDestroy(AoeObject aoe)
    {
    }

    /// <summary>
    /// firstTime: the unit has not been in this zone before.
    /// </summary>
    protected virtual void OnTargetAppeared(AoeObject aoe, ICommonBehaviour unit, bool firstTime)
    {
    }

    /// <summary>
    /// firstTime: the first scan of the zone's targets.
    /// </summary>
    protected virtual void OnTargetsUpdated(AoeObject aoe, bool firstTime)
    {
    }

    protected virtual void OnEventRaised(AoeObject aoe, Aoe.Event eventType)
    {
    }
}
