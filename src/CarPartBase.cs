/*
 * Base component for car parts. It carries an inspector-set id, layer and smoke list, takes hit
 * points in battle, and removes itself with an explosion when they run out.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class CarPartBase : MonoBehaviour
{
	/// <summary>
	/// Half of this size is added to the part's position to centre the explosion, for example (18,
	/// 16.5).
	/// </summary>
	private static readonly Vector3 DefaultPartSize = new Vector3(36f, 33f, 0f);

	[SerializeField]
	private CarPartId id;

	[SerializeField]
	private CarLayer.LayerType layer = CarLayer.LayerType.Middle;

	[SerializeField]
	private List<CarPartSmoke> smokes = null;

	public event Action<CarPartBase> Died = delegate { };

	public CarPartId Id
	{
		get
		{
			return id;
		}
	}

	public CarLayer.LayerType Layer
	{
		get
		{
			return layer;
		}
	}

    public CarPartCategory Category
    {
        get
        {
            return CarPartsManager.GetCategory(id);
        }
    }

	public OwnedPart OwnedPart
	{
		get;
		private set;
	}

    public HealthPoints HP
    {
        get;
        set;
    }

	public List<CarPartSmoke> Smokes
	{
		get
		{
			return smokes;
		}
	}

	public void Init(OwnedPart ownedPart)
	{
		OwnedPart = ownedPart;

		// Outside battle no HP is created, so Attacked always returns false there.
		if (null != GameController.Instance)
			InitInBattle();
	}

	private void InitInBattle()
	{
		var info = OwnedPart.Info;

		// Parts whose shield equals InfinityShield also keep a null HP and cannot be destroyed by
		// Attacked.
		if (null != info && CarPartsManager.InfinityShield != info.Shield)
			HP = new HealthPoints(info.Shield);
	}

    /// <summary>
    /// Returns true only for the hit that empties HP; later hits on an emptied part return false
    /// without subtracting again.
    /// </summary>
    public bool Attacked(int damage)
    {
		if (null == HP || HP.IsEmpty)
			return false;

		HP.Subtract(damage);
		var isOver = HP.IsEmpty;
		if (isOver)
			Die();

		return isOver;
    }

    public virtual void SetAnimationSpeed(float speed)
    {
    }
	
    private void Die()
    {
        var bangEffect = Instantiate(GameController.Instance.BattleEffects.BangExplosion);
        bangEffect.transform.position = transform.position - new Vector3(0f, 0f, 0.01f) + DefaultPartSize / 2f;

        // The object is deactivated before Died is raised, so handlers see it inactive, and it is
        // destroyed after they run.
        gameObject.SetActive(false);
        Died(this);
        Destroy(gameObject);
    }
}
