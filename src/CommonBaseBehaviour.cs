/*
 * Shared base for static bases such as the bus or barricade. It keeps the health points whose
 * emptiness defines death, lazily builds the health bar and level views from prefab wrappers, and
 * gives subclasses helpers for hit feedback: a mask blink tween, floating damage text, sparks and
 * sounds. The sound helpers hand over the sources that InitSounds creates, so calling them before
 * it passes null. CommonAttacked is the plain damage path: apply resistance, subtract, show the
 * number, then unregister the unit once it dies.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Base for static base objects (Bus or Barricade).
/// </summary>
public class CommonBaseBehaviour : CommonBehaviour
{
	public const float DefaultDamagetTextOffetY = -10f;

	[SerializeField] private PrefabInstance healthBar;
	[SerializeField] private PrefabInstance level;
	[SerializeField] private List<SpriteRenderer> masks = new List<SpriteRenderer>();
	[SerializeField] private GameObject sparkPref;
	private Sequence maskAnim;

	public event Action BaseDestroyed = () => {};

	/// <summary>
	/// Zero-sized placeholder that IsDead reads; subclasses replace it through the protected
	/// HealthPoints setter.
	/// </summary>
	private HealthPoints healthPoints = new HealthPoints(0, 0);
	public override bool IsDead {
		get { return healthPoints.IsEmpty; }
	}

	#region Instances

	private FxHealthBar healthBarInstance;
	public FxHealthBar HealthBar
	{
		get
		{
			// Fetched from the prefab wrapper on first access and cached; later reads reuse the
			// same instance.
			return healthBarInstance ?? (healthBarInstance = healthBar.GetInstance<FxHealthBar>());
		}
	}

	private FxBarricadeLevel barricadeLevel;
	public FxBarricadeLevel BarricadeLevel
	{
		get { return barricadeLevel ?? (barricadeLevel = level.GetInstance<FxBarricadeLevel>()); }
	}

	#endregion Instances

	public HealthPoints HealthPoints
	{
		get { return healthPoints; }
		protected set { healthPoints = value; }
	}

	private List<AudioSource> audioSources; // attack, reload, pause, resume, explosion, hit
	private AudioSource audioSource; // explosion with master group
	protected AudioSource AudioSource
	{
		get { return audioSource; }
		set { audioSource = value; }
	}

	public override Vector3 Scale
	{
		get { return Vector3.one; }
		set { }
	}

	public override CreatureInstance Creature { get; protected set; }

	protected virtual void Awake()
	{
	}

	private void OnDestroy()
	{
		if (maskAnim != null)
		{
			maskAnim.Kill();
		}
	}

	public override void Destroy()
	{
		Destroy(gameObject);
		base.Destroy();
	}

	#region blink

	/// <summary>
	/// Inits a tween for masks with blinking.
	/// </summary>
	protected void InitMasksTween()
	{
		// With no masks, maskAnim stays null, so DoBlinkOnHit tries to build it again on every
		// hit.
		if (masks.Count <= 0)
		{
			return;
		}
		// Built paused and with auto-kill off, so Restart can replay it on every hit; OnDestroy
		// kills it for that reason.
		maskAnim = DOTween.Sequence()
		                  .Pause()
		                  .SetAutoKill(false)
		                  .AppendCallback(() =>
		                  {
			                  foreach (var m in masks)
			                  {
				                  m.gameObject.SetActive(true);
				                  m.color = new Color(1f, 1f, 1f, 0f);
			                  }
		                  });
		foreach (var mask in masks)
		{
			// Copying to temp gives each tween closure its own mask reference rather than the loop
			// variable.
			var temp = mask;
			// Each mask fades to full alpha in 0.05s, then from 0.05s back to zero over 0.5s, so
			// one blink lasts 0.55s.
			maskAnim.Insert(0, DOTween.ToAlpha(() => temp.color, x => temp.color = x, 1f, .05f));
			maskAnim.Insert(0.05f, DOTween.ToAlpha(() => temp.color, x => temp.color = x, 0f, 0.5f));
		}
		maskAnim.OnComplete(() =>
		{
			foreach (var m in masks)
			{
				m.gameObject.SetActive(false);
			}
		});
	}

	protected void DoBlinkOnHit()
	{
		// init tween lazily, cos we can't know if masks gonna appears somewhere at inheriting classes on init
		if (maskAnim == null)
		{
			InitMasksTween();
		}
		if (maskAnim != null)
		{
			maskAnim.Restart();
		}
	}

	#endregion blink

	/// <summary>
	/// Spawns damage text with applying offset from height down.
	/// </summary>
	protected void SpawnDamageTextOnHit(Vector3 pos, int dmgValue)
	{
		var damageText = Instantiate(GameController.Instance.BattleEffects.FxDamageText);
		// The integer Random.Range excludes its upper bound: x shifts by -10..9 and y rises by
		// 55..69 plus the depth-based sprite offset. The smaller z draws the text just in front.
		damageText.transform.position = new Vector3(
			pos.x + UnityEngine.Random.Range(-10, 10),
			pos.y + UnityEngine.Random.Range(55, 70) + ApplySpriteOffsetY.Get(XYZ.z),
			pos.z - 0.02f
		);

		damageText.Init(dmgValue);
	}

	protected void SpawnSparkOnHit(Vector3 pos)
	{
		var spark = Instantiate(sparkPref);

		spark.transform.position = new Vector3(
			pos.x + UnityEngine.Random.Range(-10, 10),
			pos.y + UnityEngine.Random.Range(5, 10),
			pos.z - 0.02f
		);
	}

	protected void InitSounds()
	{
		audioSources = new List<AudioSource>();
		// Five battle-mixer sources are passed as a list to the attacked sound; the explosion gets
		// its own master-mixer source.
		for (var i = 0; i < 5; ++i)
		{
			var s = gameObject.AddComponent<AudioSource>();
			SoundManager.Instance.SetBattleMixerGroupToSource(s);
			audioSources.Add(s);
		}
		audioSource = gameObject.AddComponent<AudioSource>();
		SoundManager.Instance.SetMasterMixerGroupToSource(audioSource);
	}

	protected void PlayBarricadeAttackedSound()
	{
		SoundManager.Instance.TryPlayOn<SoundsBattle>(m => { m.BarricadeAttacked(audioSources); });
	}

	public void PlayBarricadeExplosionSound()
	{
		SoundManager.Instance.TryPlayOn<SoundsBattle>(m => { m.PlayBaseExplosion(audioSource); });
	}

	protected void RaiseBaseDestroyed()
	{
		BaseDestroyed();
	}
	
	protected bool CommonAttacked(ICommonBehaviour dealer, int damage, DamageType dmgType, int dmgDirX, AttackOptions options)
	{
		if (IsDead)
		{
			return false;
		}

		var dmgValue = ApplyResistToDamage(dealer, dmgType, damage);
		// Zero or negative damage skips the subtraction and the text, but the hit sound below
		// still plays.
		if (dmgValue > 0) // unlikely to get a negative "resist"
		{
			HealthPoints.Subtract(dmgValue, options.TryGet(AttackOption.DamagePastShield, false));
			SpawnDamageTextOnHit(XYZ + new Vector3(0, DefaultDamagetTextOffetY, 0), dmgValue);
		}

		SoundManager.Instance.TryPlayOn<SoundsBattle>(m => { m.ObjectHit(); });

		// check dead
		if (IsDead)
		{
			// The IsDead check on entry means a unit that is already dead returns early and is not
			// unregistered twice.
			GameController.Instance.UnitRegister.UnregisterUnit(this);
			return true;
		}
		return false;
	}
}
