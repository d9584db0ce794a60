/*
 * Serialized asset that holds the roulette's prefabs, spin easing and fade material. RouletteMenu
 * reads its controller, lever and fade material, and RouletteTweens reads the easing.
 * RouletteRewardChestPlace takes its chest place prefab through the reward options. Each field is
 * exposed only through a read-only property, so the values are set in the editor rather than
 * changed at runtime.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class RouletteScriptable : CommonBundleScriptableMenu {
	[SerializeField] private RouletteController prefabController = null;
	[SerializeField] private RouletteLamp prefabLamp = null;
	[SerializeField] private RouletteLever prefabLever = null;
	[SerializeField] private RewardPanel prefabRewardPanel = null;
	[SerializeField] private FlyingMoneyExplosion prefabFlyingMoneyExplosion = null;
	[SerializeField] private RouletteLamp prefabRouletteSegmentLamp = null;
	[SerializeField] private EasingOptions rouletteEasing = null;
	[SerializeField] private Image prefabRouletteRewardLight = null;
	[SerializeField] private ChestPlace prefabChestPlace = null;
	[SerializeField] private Material canvasFadeMaterial = null;

	public RouletteController PrefabController { get { return prefabController; } }
	public RouletteLamp PrefabLamp { get { return prefabLamp; } }
	public RouletteLever PrefabLever { get { return prefabLever; } }
	public RewardPanel PrefabRewardPanel { get { return prefabRewardPanel; } }
	public FlyingMoneyExplosion PrefabFlyingMoneyExplosion { get { return prefabFlyingMoneyExplosion; } }
	public RouletteLamp PrefabRouletteSegmentLamp { get { return prefabRouletteSegmentLamp; } }
	public EasingOptions RouletteEasing { get { return rouletteEasing; } }
	public Image PrefabRouletteRewardLight { get { return prefabRouletteRewardLight; } }
	public ChestPlace PrefabChestPlace { get { return prefabChestPlace; } }
	public Material CanvasFadeMaterial { get { return canvasFadeMaterial; } }

	[Serializable]
	public class EasingOptions {
		[SerializeField] private Ease easeStop = Ease.Linear;
		[SerializeField] private Ease easeBack = Ease.Linear;
		[SerializeField] private float timeStop = 0f;
		[SerializeField] private float timeBack = 0f;
		[SerializeField] private float rollBackAngle = 0f;
		public Ease EaseStop { get { return easeStop; } }
		public Ease EaseBack { get { return easeBack; } }
		public float TimeStop { get { return timeStop; } }
		public float TimeBack { get { return timeBack; } }
		public float RollBackAngle { get { return rollBackAngle; } }
	}
}
