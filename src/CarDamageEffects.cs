/*
 * Spawns and removes damage visuals as a car's health falls: each Info names a prefab, a parent,
 * an offset and an HP percent below which it is shown. Init must run once, before UpdateEffects,
 * with a direction of 1 or -1 that mirrors every spawned effect on x. InitFireAndSmoke builds the
 * Info list from fire settings, and UpdateEffects is then called with the current health to sync
 * what is shown.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CarDamageEffects : MonoBehaviour
{
	public void Init(List<CarDamageEffects.Info> effects, int dirX)
	{
		if (this.inited)
		{
			throw new Exception("Can't init car damage effects: already inited");
		}
		this.inited = true;
		if (dirX != 1 && dirX != -1)
		{
			throw new Exception("Direction expected as -1 or 1, but: " + dirX);
		}
		this.effectsInfos = effects;
		this.directionX = dirX;
		// Keyed by Info reference; a null value means the effect is not shown.
		this.objects = new Dictionary<CarDamageEffects.Info, GameObject>();
		foreach (CarDamageEffects.Info key in effects)
		{
			this.objects.Add(key, null);
		}
	}

	/// <summary>
	/// Smoke is removed through FxBlackSmoke.Kill; does nothing when the object has no such
	/// component.
	/// </summary>
	private void SmokeDestroyer(GameObject x)
	{
		FxBlackSmoke component = x.GetComponent<FxBlackSmoke>();
		if (component == null)
		{
			return;
		}
		component.Kill();
	}

	/// <summary>
	/// Each fire entry yields three effects sharing its Border: fire at the front, smoke at the
	/// front and smoke at the back. Only the smokes are turned off at zero HP.
	/// </summary>
	public void InitFireAndSmoke(FxBlackSmoke prefabSmoke, CarDamageEffects.FireAndSmokeInitInfo[] fires, Transform front, Transform back, int dirX = 1)
	{
		List<CarDamageEffects.Info> list = new List<CarDamageEffects.Info>();
		foreach (CarDamageEffects.FireAndSmokeInitInfo fireAndSmokeInitInfo in fires)
		{
			list.Add(new CarDamageEffects.Info(fireAndSmokeInitInfo.PrefabFire.gameObject, front, fireAndSmokeInitInfo.OffsetFire, fireAndSmokeInitInfo.Border, false, null));
			list.Add(new CarDamageEffects.Info(prefabSmoke.gameObject, front, fireAndSmokeInitInfo.OffsetSmokeFront, fireAndSmokeInitInfo.Border, true, new Action<GameObject>(this.SmokeDestroyer)));
			list.Add(new CarDamageEffects.Info(prefabSmoke.gameObject, back, fireAndSmokeInitInfo.OffsetSmokeBack, fireAndSmokeInitInfo.Border, true, new Action<GameObject>(this.SmokeDestroyer)));
		}
		this.Init(list, dirX);
	}

	public void UpdateEffects(HealthPoints hp)
	{
		foreach (CarDamageEffects.Info info in this.effectsInfos)
		{
			GameObject x = this.objects[info];
			// The percent is truncated, so 49.7 counts as 49.
			int num = (int)hp.CurrentInPercent;
			bool flag = num < info.MaxHpPercent;
			// Example with Border 50: at 49% every effect shows; at 0% the fire stays and the
			// smokes are removed.
			if (num <= 0 && info.DisableOnZeroHP)
			{
				flag = false;
			}
			// Objects are only created or removed when the wanted state differs from the current
			// one, so repeated calls at the same HP change nothing.
			if (flag != (x != null))
			{
				if (flag)
				{
					x = UnityEngine.Object.Instantiate<GameObject>(info.Prefab);
					x.transform.SetParent(info.Parent, false);
					x.transform.localPosition = info.Offset;
					// A direction of -1 mirrors the effect horizontally.
					x.transform.localScale = new Vector3((float)this.directionX, 1f, 1f);
					this.objects[info] = x;
				}
				else
				{
					if (info.DestroyAction != null)
					{
						info.DestroyAction.Invoke(x);
					}
					else
					{
						UnityEngine.Object.Destroy(x);
					}
					this.objects[info] = null;
				}
			}
		}
	}

	private List<CarDamageEffects.Info> effectsInfos;

	private Dictionary<CarDamageEffects.Info, GameObject> objects;

	private int directionX;

	private bool inited;

	public class FireAndSmokeInitInfo
	{
		public FireAndSmokeInitInfo(int border, Animator prefabFire, Vector3 offsetFire, Vector3 offsetSmokeFront, Vector3 offsetSmokeBack)
		{
            this.Border = border;
            this.PrefabFire = prefabFire;
            this.OffsetFire = offsetFire;
            this.OffsetSmokeFront = offsetSmokeFront;
            this.OffsetSmokeBack = offsetSmokeBack;
		}

		public int Border { get; private set; }

        public Animator PrefabFire { get; private set; }

        public Vector3 OffsetFire { get; private set; }

        public Vector3 OffsetSmokeFront { get; private set; }

        public Vector3 OffsetSmokeBack { get; private set; }
	}

	public class Info
	{
		public Info(GameObject prefab, Transform parent, Vector3 offset, int maxHpPercent, bool disableOnZeroHP, Action<GameObject> destroyAction = null)
		{
			this.Prefab = prefab;
			this.Parent = parent;
			this.Offset = offset;
			this.MaxHpPercent = maxHpPercent;
			this.DisableOnZeroHP = disableOnZeroHP;
			this.DestroyAction = destroyAction;
		}

		public GameObject Prefab { get; private set; }

        public Transform Parent { get; private set; }

        public Vector3 Offset { get; private set; }

        public int MaxHpPercent { get; private set; }

        public Action<GameObject> DestroyAction { get; private set; }

        public bool DisableOnZeroHP { get; private set; }

    }
}
