using System.Collections.Generic;
using System.Linq;

/// <summary>
/// One kind of AoE zone: its settings (size, life time, scan delay...) and the effects every zone
/// of this kind applies.
/// </summary>
public class AoeTemplate
{
    private readonly List<AoeEffectEvents> effects = new List<AoeEffectEvents>();
    private readonly AoeOptions<Aoe.TemplateOption> options = new AoeOptions<Aoe.TemplateOption>();

    public AoeTemplate(Aoe.Template id)
    {
        Id = id;
    }

    public Aoe.Template Id { get; private set; }

    public AoeOptions<Aoe.TemplateOption> Options
    {
        get { return options; }
    }

    public IEnumerable<AoeEffectEvents> Effects
    {
        get { return effects; }
    }

    public AoeTemplate AddEffect(AoeEffectEvents effect)
    {
        effects.Add(effect);
        return this;
    }

    public bool IsHaveEffect<T>() where T : AoeEffectEvents
    {
        return effects.OfType<T>().Any();
    }

    /// <summary>
    /// Called by a new zone of this template: its effects start listening to it.
    /// </summary>
    public void SubscribeObject(AoeObject aoe)
    {
        foreach (var effect in effects)
        {
            effect.Subscribe(aoe);
        }
    }
}
