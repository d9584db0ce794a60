/*
 * Turns dead humans and zombies into corpse effects and, when a corpse's lifetime ends, spawns the
 * creature it resurrects into on a team chosen by game mode, leaving a death decal. The
 * constructor subscribes to UnitRegister.UnitDied and Dispose unsubscribes. OnUnitDied leads to
 * SpawnCorpse, which records the corpse in a list and binds a lifetime-end callback.
 * OnCorpseLifeTimeEnded removes it and hides it without spawning when there is no target or the
 * spot lies inside the left team's battle bus. Otherwise it asks that team's spawner for the unit.
 * A static table gives each resurrecting type its target, repeat cap and corpse lifetime.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class CorpseManager : IDisposable {

    /// <summary>
    /// Selects which sprite GetDecal reads from unit data, and whether SpawnDecal uses the
    /// time-order decal (Death, Spawn) or the plain one (AfterMelee).
    /// </summary>
    public enum Decal { Death, Spawn, AfterMelee }

    /// <summary>
    /// Kept so Dispose can unsubscribe from the same register it subscribed to.
    /// </summary>
    private UnitRegister unitRegister;
	/// <summary>
	/// Created on first use by GetCorpsesHolder; every corpse is parented under it.
	/// </summary>
	private Transform corpsesHolder;
    /// <summary>
    /// Live corpses: added in SpawnCorpse, removed when a lifetime ends or all at once by
    /// FadeAllCorpses; HasCorpses and GetCorpsePositions read it.
    /// </summary>
    private List<FxCreatureCorpse> corpses = new List<FxCreatureCorpse>();

    /// <summary>
    /// What a corpse turns into, how many times a resurrection chain may repeat and how long the
    /// corpse lies; values are set only through the Create overloads.
    /// </summary>
    public class ResurrectInfo {
        public ResurrectInfo() {
        }

        public CreatureTemplate.CreatureType ResurrectTo { get; private set; }
        public int MaxResurrectCount { get; private set; }
        public ResurrectTime CorpseResurrectTime { get; private set; }

        /// <summary>
        /// The shorter overloads default to a cap of 1 and a new ResurrectTime, so the corpse rises
        /// once after about 10 seconds plus or minus 1.
        /// </summary>
        public static ResurrectInfo Create(CreatureTemplate.CreatureType resurrectTo) {
            return Create(resurrectTo, 1, new ResurrectTime());
        }

        public static ResurrectInfo Create(CreatureTemplate.CreatureType resurrectTo, int maxResurrectCount) {
            return Create(resurrectTo, maxResurrectCount, new ResurrectTime());
        }

        public static ResurrectInfo Create(CreatureTemplate.CreatureType resurrectTo, ResurrectTime corpseResurrectTime) {
            return Create(resurrectTo, 1, corpseResurrectTime);
        }

        public static ResurrectInfo Create(CreatureTemplate.CreatureType resurrectTo, int maxResurrectCount, ResurrectTime corpseResurrectTime) {
            ResurrectInfo info = new ResurrectInfo();
            info.ResurrectTo = resurrectTo;
            // SpawnCorpse compares this with the dead unit's counter plus one: with a cap of 2,
            // deaths at counters 0 and 1 still resurrect, while a death at counter 2 does not.
            info.MaxResurrectCount = maxResurrectCount;
            info.CorpseResurrectTime = corpseResurrectTime;
            return info;
        }
    }

    /// <summary>
    /// A base corpse lifetime plus a symmetric random spread around it.
    /// </summary>
    public class ResurrectTime {
        public const float DefaultCorpseLifeTime = 10f;
        private const float DefaultRandomDelta = 1f;           

        public ResurrectTime() {
            this.CorpseLifeTime = DefaultCorpseLifeTime;
            this.CorpseLifeTimeDelta = DefaultRandomDelta;
        }

        public ResurrectTime(float corpseLifeTime, float corpseLifeTimeDelta) {
            this.CorpseLifeTime = corpseLifeTime;
            this.CorpseLifeTimeDelta = corpseLifeTimeDelta;
        }

        public float CorpseLifeTime { get; private set; }
        public float CorpseLifeTimeDelta { get; private set; }

        public float GetRandomCorpseLifeTime() {
            // With the defaults 10 and 1 this gives a value from 9 to 11; with (0, 0) it is always
            // 0.
            return CorpseLifeTime + UnityEngine.Random.Range(-CorpseLifeTimeDelta, CorpseLifeTimeDelta);
        }
    }

    /// <summary>
    /// Keys are the dying creature's visual type, values what it becomes. Entries that point to
    /// themselves (z_undead, z_soldier) come back as the same type, which is what IsUndead tests;
    /// z_undead may do so five times. h_saw and z_prisoner use a zero lifetime with zero spread. A
    /// type missing here makes GetResurrectingInfo throw.
    /// </summary>
    private static Dictionary<CreatureTemplate.CreatureType, ResurrectInfo> resurrectInfos = new Dictionary<CreatureTemplate.CreatureType, ResurrectInfo>() {
        { CreatureTemplate.CreatureType.h_naked,        ResurrectInfo.Create(CreatureTemplate.CreatureType.z_naked)           },
        { CreatureTemplate.CreatureType.h_glenn,        ResurrectInfo.Create(CreatureTemplate.CreatureType.h_glenn2)          },
        { CreatureTemplate.CreatureType.h_glenn2,       ResurrectInfo.Create(CreatureTemplate.CreatureType.z_puke, 2)         },                     
        { CreatureTemplate.CreatureType.h_puke,         ResurrectInfo.Create(CreatureTemplate.CreatureType.z_puke)            },
        { CreatureTemplate.CreatureType.h_builder,      ResurrectInfo.Create(CreatureTemplate.CreatureType.z_builder)         },
        { CreatureTemplate.CreatureType.h_chopper,      ResurrectInfo.Create(CreatureTemplate.CreatureType.z_chopper)         },
        { CreatureTemplate.CreatureType.h_farmer,       ResurrectInfo.Create(CreatureTemplate.CreatureType.z_puke)            },        
        { CreatureTemplate.CreatureType.h_charlotte,    ResurrectInfo.Create(CreatureTemplate.CreatureType.z_girl)            },               
        { CreatureTemplate.CreatureType.h_carlos,       ResurrectInfo.Create(CreatureTemplate.CreatureType.z_puke)            },
        { CreatureTemplate.CreatureType.h_cop,          ResurrectInfo.Create(CreatureTemplate.CreatureType.z_cop)             },        
        { CreatureTemplate.CreatureType.h_cheechmarin,  ResurrectInfo.Create(CreatureTemplate.CreatureType.z_cheechmarin)     },
        { CreatureTemplate.CreatureType.h_firefighter,  ResurrectInfo.Create(CreatureTemplate.CreatureType.z_firefighter)     },
        { CreatureTemplate.CreatureType.h_jailer,       ResurrectInfo.Create(CreatureTemplate.CreatureType.z_puke)            },
        { CreatureTemplate.CreatureType.z_undead,       ResurrectInfo.Create(CreatureTemplate.CreatureType.z_undead, 5)       },        
        { CreatureTemplate.CreatureType.h_jailerrifle,  ResurrectInfo.Create(CreatureTemplate.CreatureType.z_puke)            },
        { CreatureTemplate.CreatureType.h_medic,        ResurrectInfo.Create(CreatureTemplate.CreatureType.z_witch)           },        
        { CreatureTemplate.CreatureType.h_judi,         ResurrectInfo.Create(CreatureTemplate.CreatureType.z_girl)            },
        { CreatureTemplate.CreatureType.h_saw,          ResurrectInfo.Create(CreatureTemplate.CreatureType.z_monk, new ResurrectTime(0f, 0f)) }, 
        { CreatureTemplate.CreatureType.h_guard,        ResurrectInfo.Create(CreatureTemplate.CreatureType.z_undead)          },
        { CreatureTemplate.CreatureType.h_berserker,    ResurrectInfo.Create(CreatureTemplate.CreatureType.z_naked)           },
        { CreatureTemplate.CreatureType.b_naked,        ResurrectInfo.Create(CreatureTemplate.CreatureType.z_naked)           },
        { CreatureTemplate.CreatureType.b_farmer,       ResurrectInfo.Create(CreatureTemplate.CreatureType.z_puke)            },
        { CreatureTemplate.CreatureType.b_cap,          ResurrectInfo.Create(CreatureTemplate.CreatureType.z_puke)            },
        { CreatureTemplate.CreatureType.b_builder,      ResurrectInfo.Create(CreatureTemplate.CreatureType.z_undead)          },
        { CreatureTemplate.CreatureType.b_biker,        ResurrectInfo.Create(CreatureTemplate.CreatureType.z_puke)            },
        { CreatureTemplate.CreatureType.h_sonya,        ResurrectInfo.Create(CreatureTemplate.CreatureType.z_witch)           },                      
        { CreatureTemplate.CreatureType.h_mechanic,     ResurrectInfo.Create(CreatureTemplate.CreatureType.z_puke)            },                      
        { CreatureTemplate.CreatureType.h_sniper,       ResurrectInfo.Create(CreatureTemplate.CreatureType.z_girl)            },                      
        { CreatureTemplate.CreatureType.z_soldier,      ResurrectInfo.Create(CreatureTemplate.CreatureType.z_soldier)         },                      
        { CreatureTemplate.CreatureType.h_lester,       ResurrectInfo.Create(CreatureTemplate.CreatureType.z_puke)            },                      
        { CreatureTemplate.CreatureType.h_hero,         ResurrectInfo.Create(CreatureTemplate.CreatureType.z_soldier)         },                      
        { CreatureTemplate.CreatureType.h_heavyGuard,   ResurrectInfo.Create(CreatureTemplate.CreatureType.z_heavyGuard)      },
        { CreatureTemplate.CreatureType.z_prisoner,     ResurrectInfo.Create(CreatureTemplate.CreatureType.z_preAlien, 2, new ResurrectTime(0f, 0f)) },                                
        { CreatureTemplate.CreatureType.h_austin,       ResurrectInfo.Create(CreatureTemplate.CreatureType.z_puke)            },                      
        { CreatureTemplate.CreatureType.h_lightSoldier, ResurrectInfo.Create(CreatureTemplate.CreatureType.z_soldier)         },
        { CreatureTemplate.CreatureType.h_agent,        ResurrectInfo.Create(CreatureTemplate.CreatureType.z_puke)            },
        { CreatureTemplate.CreatureType.h_agent002,     ResurrectInfo.Create(CreatureTemplate.CreatureType.z_puke)            },        
        { CreatureTemplate.CreatureType.h_carol,        ResurrectInfo.Create(CreatureTemplate.CreatureType.z_girl)            },                      
        { CreatureTemplate.CreatureType.h_toadstool,    ResurrectInfo.Create(CreatureTemplate.CreatureType.z_witch)           },                      
        { CreatureTemplate.CreatureType.h_queen,        ResurrectInfo.Create(CreatureTemplate.CreatureType.z_girl)            },          
    };

    /// <summary>
    /// Subscribes at once, so every later death in the register reaches OnUnitDied until Dispose is
    /// called.
    /// </summary>
    public CorpseManager(UnitRegister unitRegister) {
		this.unitRegister = unitRegister;
		unitRegister.UnitDied += OnUnitDied;
	}

	public bool HasCorpses {
		get { return corpses.Count > 0; }
	}

	//------------------------------------------ static ---------------------------------------------

	public static ResurrectInfo GetResurrectingInfo(CreatureTemplate.CreatureType creature) {
        if (!IsResurrectingCreature(creature)) {
            throw new Exception("Trying get resurrecting info for non resurrecting creature: " + creature);
        }
        return resurrectInfos[creature];
    }

    /// <summary>
    /// Returns the base lifetime without the random spread, and 10 for types not in the table.
    /// </summary>
    public static float GetCorpseLifeTime(CreatureTemplate.CreatureType creature) {
        if (!IsResurrectingCreature(creature)) {
            return ResurrectTime.DefaultCorpseLifeTime;
        }
        return resurrectInfos[creature].CorpseResurrectTime.CorpseLifeTime;
    }

    public static bool IsResurrectingCreature(CreatureTemplate.CreatureType creature) {
        return resurrectInfos.ContainsKey(creature);
    }
	
	/// <summary>
	/// True only when the type is in the table and its target counts as a human for UnitsManager.
	/// </summary>
	public static bool IsResurrectingToHuman(CreatureTemplate.CreatureType creature) {
        ResurrectInfo info;
        return resurrectInfos.TryGetValue(creature, out info) && UnitsManager.IsHumanPersonOrUnCollectibleHuman(info.ResurrectTo);
    }
	
	/// <summary>
	/// True only for table entries whose target equals the key, such as z_undead and z_soldier.
	/// </summary>
	public static bool IsUndead(CreatureTemplate.CreatureType creature) {
        ResurrectInfo info;
        return resurrectInfos.TryGetValue(creature, out info) && info.ResurrectTo == creature;
    }

    /// <summary>
    /// A human-type spawn keeps the team of the dead unit, and anything else rises as Neutral.
    /// </summary>
    public static UnitTeam GetSpawnTeamPVPMission(CreatureTemplate.CreatureType spawnType, UnitTeam prevTeam) {
        return (UnitsManager.IsHumanPersonOrUnCollectibleHuman(spawnType) ? prevTeam : UnitTeam.Neutral);
    }

    /// <summary>
    /// Chooses the bandit rule when the mission's main wave has bandits, and the common rule
    /// otherwise.
    /// </summary>
    public static UnitTeam GetSpawnTeamCampaignMission(CreatureTemplate.CreatureType spawnType) {
        return (!GameController.Settings.Mission.MainWaveHasBandits ? GetSpawnTeamCommonMission(spawnType) : GetSpawnTeamBanditsMission(spawnType));
	}

    /// <summary>
    /// Human types go to the left team and all others to the right.
    /// </summary>
    public static UnitTeam GetSpawnTeamCommonMission(CreatureTemplate.CreatureType spawnType) {
        return (UnitsManager.IsHumanPersonOrUnCollectibleHuman(spawnType) ? UnitTeam.LeftUnit : UnitTeam.RightUnit);
    }

    /// <summary>
    /// Same as the common rule, but non-humans join RightBandits instead of RightUnit.
    /// </summary>
    public static UnitTeam GetSpawnTeamBanditsMission(CreatureTemplate.CreatureType spawnType) {
        return (UnitsManager.IsHumanPersonOrUnCollectibleHuman(spawnType) ? UnitTeam.LeftUnit : UnitTeam.RightBandits);
    }

    //------------------------------------------ nonstatic ---------------------------------------------
    
    public void Dispose() {
		unitRegister.UnitDied -= OnUnitDied;
	}

	/// <summary>
	/// Only humans and zombies leave corpses; disintegrated units and every other behaviour type
	/// leave nothing.
	/// </summary>
	private void OnUnitDied(ICommonBehaviour unit) {
		if (unit is CommonHumanBehaviour || unit is ZombieBehaviour) {
			if ((unit as CommonUnitBehaviour).Disintegrated) {
				return;
			}

			SpawnCorpse(unit as CommonUnitBehaviour);
		}
	}

	/// <summary>
	/// For these three types the corpse faces the move direction instead of being set from the
	/// fatal hit (see GetCorpseSpriteScaleX).
	/// </summary>
	public bool UnitIgnoresFatalDamageDirection(CreatureTemplate.CreatureType unit) {
		switch (unit) {
			case CreatureTemplate.CreatureType.h_specops:
			case CreatureTemplate.CreatureType.z_cop:
			case CreatureTemplate.CreatureType.z_cephalopoda:
				return true;
		}
		return false;
	}

	/// <summary>
	/// Loads the unit's data bundle by type; returns null when there is no data or the chosen
	/// sprite is unset, and SpawnDecal then draws nothing.
	/// </summary>
	private Sprite GetDecal(CreatureTemplate.CreatureType type, Decal decalType) {
        UnitDataScriptableObject unitData = GameController.Instance.AssetBundleLoaderUnitData.LoadBundle(type);
        Sprite decal = null;
        if (unitData != null) {
			switch (decalType) {
				case Decal.Death: decal = unitData.SpriteAfterDeath; break;
				case Decal.AfterMelee: decal = unitData.SpriteAfterMelee; break;
				case Decal.Spawn: decal = unitData.SpriteAfterSpawn; break;
			}
        }
        return decal;
    }

    /// <summary>
    /// Decides by the unit's creature type: the three listed zombie types resurrect, the four
    /// listed human types do not, and otherwise any non-zombie does. Most zombies therefore leave a
    /// corpse that only fades.
    /// </summary>
    private bool IsResurrectingUnit(CreatureTemplate.CreatureType unitId) {
        switch (unitId) {
            case CreatureTemplate.CreatureType.z_undead:
            case CreatureTemplate.CreatureType.z_soldier:
            case CreatureTemplate.CreatureType.z_prisoner:
                return true;
            case CreatureTemplate.CreatureType.h_ballisticShielder:
            case CreatureTemplate.CreatureType.h_soldierCap:
            case CreatureTemplate.CreatureType.h_specops:
            case CreatureTemplate.CreatureType.h_swat:
                return false;
        }
        return !UnitsManager.IsZombie(unitId);
    }
  
    /// <summary>
    /// Example: with a fatal direction of 1 the scale is -1; for an ignoring type moving at -1 it
    /// is -1 too.
    /// </summary>
    private int GetCorpseSpriteScaleX(CreatureTemplate.CreatureType type, int moveDirectionX, int fatalDirectionX) {
        return UnitIgnoresFatalDamageDirection(type) ? moveDirectionX : -fatalDirectionX;       
    }

    private void SpawnCorpse(CommonUnitBehaviour unit) {
        CreatureTemplate.CreatureType spawnType = CreatureTemplate.CreatureType.None;
        // The counter the risen creature would carry; it is compared with the cap and passed on to
        // the spawn.
        int resurrectCounter = unit.ResurrectCounter + 1;
        float corpseLifeTime = ResurrectTime.DefaultCorpseLifeTime;

		CreatureTemplate.CreatureType resurrectFrom = unit.CreatureType;
        UnitTeam oldTeam = unit.Team;
        // Non-resurrecting units keep spawn type None and the 10-second lifetime, so their corpse
        // is only hidden when it expires. The check uses CreatureType, but the table lookup uses
        // VisualType.
        if (IsResurrectingUnit(unit.CreatureType)) {
			ResurrectInfo resurrectInfo = GetResurrectingInfo(unit.VisualType);
            spawnType = resurrectInfo.ResurrectTo;
            corpseLifeTime = resurrectInfo.CorpseResurrectTime.GetRandomCorpseLifeTime();
            // With z_undead's cap of 5, a unit at counter 4 reaches 5 and rises, while one at
            // counter 5 reaches 6 and gets None. The random lifetime is kept either way.
            if (resurrectCounter > resurrectInfo.MaxResurrectCount) {
                spawnType = CreatureTemplate.CreatureType.None;
            }

            // In PvP, a corpse whose target would rise on the same non-neutral team, which happens
            // only for human-type targets, gets a lifetime of 0.001 seconds.
            if (GameController.Settings.Mode == GameController.Mode.PvP && spawnType != CreatureTemplate.CreatureType.None) {
                UnitTeam newTeam = GetSpawnTeamPVPMission(spawnType, oldTeam);
                if (oldTeam != UnitTeam.Neutral && newTeam == oldTeam) {
                    corpseLifeTime = 0.001f;
                }
            }
        }

        FxCreatureCorpse corpse = GameObject.Instantiate<FxCreatureCorpse>(GameController.Instance.BattleEffects.FxCreatureCorpse);
        // The handler captures the unit and corpse, so VisualType, the randomizer bonus and
        // SpriteBlendColor are read when the lifetime ends, after the blend colour set below.
        corpse.CorpseLifeTimeEnded += (c) => { OnCorpseLifeTimeEnded(c, oldTeam, unit.VisualType, spawnType, corpse.SpriteBlendColor, resurrectCounter, resurrectFrom, unit.Randomizer.CurrentBonus); };
        // The holder starts at the origin, so the local position set next matches the unit's
        // position unless the holder has been moved.
        corpse.transform.SetParent(GetCorpsesHolder(), false);
        corpse.transform.localPosition = unit.XYZ;        
        float scaleX = GetCorpseSpriteScaleX(unit.VisualType, unit.Targeter.MoveDirectionX, unit.FatalDamageDirectionX);
        corpse.Scale = new Vector3(scaleX, 1f, 1f);
        corpses.Add(corpse);
		// The blend colour is copied only when the unit has an animator with a SpriteRenderer;
		// otherwise the corpse keeps its own.
		if (unit.BattleUnit != null && unit.BattleUnit.Animator != null) {
            SpriteRenderer sr = unit.BattleUnit.Animator.GetComponent<SpriteRenderer>();
            if (sr != null) {
                corpse.SpriteBlendColor = unit.BattleUnit.ColorController.GetRealBlendColor();
            }
        }

        // Init runs last, after scale, colour and parent are set.
        corpse.Init(unit.VisualType, corpseLifeTime);
    }
	    
    private void OnCorpseLifeTimeEnded(FxCreatureCorpse corpse, UnitTeam corpseTeam, CreatureTemplate.CreatureType corpseType, CreatureTemplate.CreatureType spawnType, Color color, int resurrectCounter, CreatureTemplate.CreatureType resurrectFrom, UnitRandomizer.Bonus bonus) {
        // Each corpse must still be in the list when its lifetime ends, otherwise this throws.
        if (!corpses.Remove(corpse)) {
            throw new Exception("Corpse not found " + corpseType);
        }

        var corpseX = corpse.transform.position.x;
        var corpseZ = corpse.transform.position.z;
        // The corpse's facing is recovered from the sign of its X scale.
        int direction = (corpse.Scale.x > 0f ? 1 : -1);

        bool isInsideBus = false;
        // No target means the corpse is treated as inside the bus, so it is just hidden and
        // nothing spawns.
        if (spawnType == CreatureTemplate.CreatureType.None) {
            isInsideBus = true;
        } else if (GameController.Instance.LeftTeam.BattleBus != null) {
			var realType = UnitsManager.GetRealType(spawnType);
			CreatureTemplate creatureTemplate = UnitsManager.Instance.GetCreature(realType);

            if (creatureTemplate == null) {
                throw new Exception("Not found template for: " + spawnType);
            }

            float spawnShift = creatureTemplate.SpawnShift * direction;
            isInsideBus = GameController.Instance.LeftTeam.BattleBus.IsInsideBus(corpseX + spawnShift, corpseZ);
        }
        if (isInsideBus) {
            corpse.Hide();
            return;
        }

		// Modes not listed here get UnitTeam.None.
		UnitTeam team;
        switch (GameController.Settings.Mode) {
			case GameController.Mode.Campaign:	team = GetSpawnTeamCampaignMission(spawnType); break;
			case GameController.Mode.PvP:		team = GetSpawnTeamPVPMission(spawnType, corpseTeam); break;
			case GameController.Mode.WallMart:
            case GameController.Mode.Xmas:
            case GameController.Mode.Rage:		team = GetSpawnTeamCommonMission(spawnType); break;
			case GameController.Mode.CornFarm:	team = GetSpawnTeamBanditsMission(spawnType); break;
			default:							team = UnitTeam.None; break;
		}

		Spawner spawner = GameController.Instance.GetTeam(team).Spawner;
        // The risen unit walks opposite to the corpse's facing.
        int moveDirection = -direction;
        spawner.SpawnUnit(spawnType, corpseX, corpseZ, moveDirection, color, resurrectFrom, resurrectCounter, bonus: bonus);
        // The death decal uses the dead creature's type, not the spawned one, and the corpse is
        // hidden only after the spawn request.
        SpawnDecal(corpseType, Decal.Death, corpse.transform.position, direction);
        corpse.Hide(false);
    }

    /// <summary>
    /// A custom sprite wins over the unit data lookup; if neither gives a sprite, nothing is drawn.
    /// Death and Spawn decals use the time-order decal lowered by the creature's foot offset Y, and
    /// AfterMelee uses the plain decal with the creature's animation offset applied to its sprite.
    /// </summary>
    public void SpawnDecal(CreatureTemplate.CreatureType unitType, Decal decalType, Vector3 position, float direction, Sprite customDecalSprite = null) {
        Sprite decalSprite = customDecalSprite ?? GetDecal(unitType, decalType);
        if (decalSprite != null) {
            if (decalType == Decal.Death || decalType == Decal.Spawn) {
                FxDecal decal = SpawnDecal(decalSprite, position, direction, null, true);
                float offsetY, offsetX, scale;
                CreaturesOffsets.GetFootOffsetY(unitType, out offsetX, out offsetY, out scale);
                var position2 = decal.transform.position;
                position2.y -= offsetY;
                decal.transform.position = position2;
            } else {
                FxDecal decal = SpawnDecal(decalSprite, position, direction);
                CreatureTemplate.ApplyAnimOffsetY(unitType, decal.SpriteRenderer.transform);
            }
        }
    }

    /// <summary>
    /// The time-order decal stays unparented and is raised by ApplySpriteOffsetY for its Z, while
    /// the plain decal goes under DecalsRoot with an extra Init argument. Both are flipped by
    /// direction on X, and the optional local position moves only the sprite.
    /// </summary>
    public FxDecal SpawnDecal(Sprite decalSprite, Vector3 position, float direction, Vector3? spriteLocalPosition = null, bool isTimeOrderDecal = false) {
        var decal = (FxDecal)null;
        if (isTimeOrderDecal) {
            decal = GameObject.Instantiate<FxDecal>(GameController.Instance.BattleEffects.FxTimeOrderDecal);
            decal.transform.position = position;
            var pos = decal.transform.position;
            pos.y = pos.y + ApplySpriteOffsetY.Get(position.z);

            decal.transform.position = pos;
            decal.Init(decalSprite, 5f, 2f);
        } else {
            decal = GameObject.Instantiate<FxDecal>(GameController.Instance.BattleEffects.FxDecal);
            decal.transform.SetParent(GameController.Instance.DecalsRoot, false);
            decal.transform.position = position;

            decal.Init(decalSprite, 5f, 2f, 10f);
        }
         
        decal.Scale = new Vector3(direction, 1f, 1f);
        if (spriteLocalPosition != null) {
            decal.SpriteRenderer.transform.localPosition = spriteLocalPosition.Value;
        }
        return decal;
    }
	
	/// <summary>
	/// ReferenceEquals skips Unity's overloaded null check, so the holder is created once, on the
	/// first corpse.
	/// </summary>
	private Transform GetCorpsesHolder() {
		if (ReferenceEquals(corpsesHolder, null)) {
			corpsesHolder = new GameObject("Corpses").transform;
		}

		return corpsesHolder;
	}

	/// <summary>
	/// Positions are read lazily while iterating; adding or removing corpses mid-iteration makes
	/// the list enumerator throw.
	/// </summary>
	public IEnumerable<Vector3> GetCorpsePositions() {
		foreach (FxCreatureCorpse corpse in corpses) {
			yield return corpse.transform.position;
		}
	}

	/// <summary>
	/// Hides every live corpse and empties the list without spawning anything.
	/// </summary>
	public void FadeAllCorpses() {
		for (int i = corpses.Count - 1; i >= 0; i--) {
			corpses[i].Hide();
		}
		corpses.Clear();
	}
}
