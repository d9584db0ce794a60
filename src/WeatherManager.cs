/*
 * Creates the sand and rain weather effects for a mission when Init is called, enabling the one
 * matching the mission's weather type, and disposes both when the component is destroyed. The sand
 * effect also takes the particle prefab, a gradient shader and the background's maximum height.
 */
using UnityEngine;

public class WeatherManager : MonoBehaviour
{
    [SerializeField]
    private Transform sandEffectTransform;

    [SerializeField]
    private Transform rainEffectTransform;

    [SerializeField]
    private SandParticles sandParticlesPrefab;

    [SerializeField]
    private Shader gradientShader;

    public SandEffect SandEffect { get; private set; }

    public RainEffect RainEffect { get; private set; }

    public void Init(MissionInfo mission)
    {
        this.SandEffect = new SandEffect(this.sandEffectTransform, this.gradientShader, mission.WeatherType == MissionInfo.WeatherTypes.Sandstorm, this.sandParticlesPrefab, GameController.Instance.BackgroundManager.MaxHeight);
        this.RainEffect = new RainEffect().Init(mission.WeatherType == MissionInfo.WeatherTypes.Rain, this.rainEffectTransform, mission.Weather);
    }

    /// <summary>
    /// Each effect is disposed only if Init created it, and the property is cleared afterwards.
    /// </summary>
    private void OnDestroy()
    {
        if (this.SandEffect != null)
        {
            this.SandEffect.Dispose();
            this.SandEffect = null;
        }

        if (this.RainEffect != null)
        {
            this.RainEffect.Dispose();
            this.RainEffect = null;
        }
    }
}
