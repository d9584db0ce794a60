using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The noise of the battle. Units that make noise (shots, attacks, explosions) get an emitter
/// while they are registered; their noise adds up, dies down with time, and when it fills the
/// mission's noise level (MaxNoise) the mission's noise wave of zombies comes and the noise starts
/// again from zero. Without a mission level MaxNoise is 100 (the tutorial's example); the fall-off
/// speed is a plain value.
/// </summary>
public class NoiseManager
{
    public const float DefaultMaxNoise = 100f;
    public const float NoiseFallPerSecond = 2f;

    /// <summary>
    /// Something that makes noise in battle; the manager sets its emitter while it is registered.
    /// </summary>
    public interface INoiseEntity
    {
        NoiseEmitter NoiseEmitter { get; set; }
    }

    public class NoiseEmitter
    {
        private readonly NoiseManager manager;

        public NoiseEmitter(NoiseManager manager)
        {
            this.manager = manager;
        }

        public void EmitNoise(int amount)
        {
            manager.AddNoise(amount);
        }
    }

    private readonly UnitRegister unitRegister;
    private readonly ZombieSpawner zombieSpawner;
    private readonly string noiseDeck;

    public NoiseManager(UnitRegister unitRegister, ZombieSpawner zombieSpawner)
    {
        this.unitRegister = unitRegister;
        this.zombieSpawner = zombieSpawner;

        var mission = GameController.Settings != null ? GameController.Settings.Mission : null;
        MaxNoise = mission != null && mission.NoiseLevel > 0 ? mission.NoiseLevel : DefaultMaxNoise;
        noiseDeck = mission != null ? mission.NoiseDeck : null;

        unitRegister.LeftUnitAdded += OnUnitAdded;
        unitRegister.RightUnitAdded += OnUnitAdded;
        unitRegister.NeutralUnitAdded += OnUnitAdded;
        unitRegister.UnitRemoved += OnUnitRemoved;
        foreach (var unit in unitRegister.Units)
        {
            OnUnitAdded(unit);
        }
    }

    public float Noise { get; private set; }
    public float MaxNoise { get; private set; }
    public int NoiseWavesCount { get; private set; }

    public void AddNoise(int amount)
    {
        if (amount <= 0)
        {
            return;
        }

        Noise += amount;
        if (Noise >= MaxNoise)
        {
            Noise = 0f;
            SpawnNoiseWave();
        }
    }

    public void FixedUpdate(float deltaTime)
    {
        Noise = Mathf.Max(0f, Noise - NoiseFallPerSecond * deltaTime);
    }

    public void Dispose()
    {
        unitRegister.LeftUnitAdded -= OnUnitAdded;
        unitRegister.RightUnitAdded -= OnUnitAdded;
        unitRegister.NeutralUnitAdded -= OnUnitAdded;
        unitRegister.UnitRemoved -= OnUnitRemoved;
        foreach (var unit in unitRegister.Units)
        {
            OnUnitRemoved(unit);
        }
    }

    private void OnUnitAdded(ICommonBehaviour unit)
    {
        var entity = unit as INoiseEntity;
        if (entity != null)
        {
            entity.NoiseEmitter = new NoiseEmitter(this);
        }
    }

    private void OnUnitRemoved(ICommonBehaviour unit)
    {
        var entity = unit as INoiseEntity;
        if (entity != null)
        {
            entity.NoiseEmitter = null;
        }
    }

    /// <summary>
    /// The noise deck ("type", "type-count", or a number of seconds to wait) is sent from the
    /// zombie side in its order.
    /// </summary>
    private void SpawnNoiseWave()
    {
        NoiseWavesCount++;
        var deck = Spawner.ParseDeckFromString(noiseDeck);
        if (deck == null || zombieSpawner == null)
        {
            return;
        }

        zombieSpawner.StartCoroutine(CoSpawnDeck(deck));
    }

    private IEnumerator CoSpawnDeck(List<DeckItem> deck)
    {
        foreach (var item in deck)
        {
            if (item.Type == DeckItem.ItemType.Delay)
            {
                yield return new WaitForSeconds(item.DelaySec);
            }
            else
            {
                zombieSpawner.SpawnOneUnit(item.CreatureType);
            }
        }
    }
}
