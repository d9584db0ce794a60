/*
 * Runs a rectangular area-of-effect zone built from a template. Init reads the template's options,
 * registers the zone with the template, and starts a lifetime timer. When tracking is on, it also
 * starts a repeating scan of registered units. Each scan replaces TargetsInArea with the units
 * whose x and z spans overlap the zone's, then raises TargetsUpdated and one TargetAppeared per
 * unit that was not in the previous scan. Visitors keeps every unit that has entered, minus units
 * reported dead, so TargetAppeared can tell a first entry from a re-entry. Destroying the object
 * stops the timer, drops the death subscription, and raises Destroying and then Unsubscribe.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

public class AoeObject : MonoBehaviour, IBounds
{
    public AoeTemplate Template { get; private set; }

    public float LifeTime { get; private set; }
    public bool TargetsUpdaterStartDelayed { get; set; }

    public event Action<AoeObject> InitComplete = a => { };
    public event Action<AoeObject> Destroying = a => { };
    public event Action<AoeObject> Unsubscribe = a => { };
    public event Action<AoeObject, ICommonBehaviour, bool> TargetAppeared = (a, b, c) => { }; // b - unit, c - is new
    public event Action<AoeObject, bool> TargetsUpdated = (a, b) => { }; // b - is TargetsInArea changed
    public event Action<AoeObject, Aoe.Event> EventRaised = (a, b) => { };

    public List<ICommonBehaviour> TargetsInArea { get; private set; }
    private List<ICommonBehaviour> Visitors { get; set; }

    private Vector2 LoadedHalfSize { get; set; }
    private bool WasHalfSizeLoaded { get; set; }

    private float? DestroyTime { get; set; }
    private Coroutine DestroyCoroutine { get; set; }

    private void OnDestroy()
    {
        if (DestroyCoroutine != null)
        {
            StopCoroutine(DestroyCoroutine);
            DestroyCoroutine = null;
        }

        if (GameController.Instance != null)
        {
            GameController.Instance.UnitRegister.UnitDied -= OnUnitDied;
        }

        Destroying(this);
        Unsubscribe(this);
    }

    public void Init(AoeTemplate template)
    {
        // Init may run only once per object, and a second call or a null template throws.
        if (Template != null) throw new Exception("AoeObject template already not null");
        if (template == null) throw new Exception("AoeObject trying to init with null template");

        // Both lists are created here, so OnUnitDied and the scan coroutine depend on Init having
        // run first.
        TargetsInArea = new List<ICommonBehaviour>();
        Visitors = new List<ICommonBehaviour>();

        Template = template;
        ResetDestroyTime();

        Template.SubscribeObject(this);

        InitComplete(this);

        GameController.Instance.UnitRegister.UnitDied += OnUnitDied;

        bool trackingUnits;
        // The third argument is the fallback value, so tracking is on when the template does not
        // set this option.
        template.Options.TryGetOption(Aoe.TemplateOption.TrackingUnits, out trackingUnits, true, true);
        if (trackingUnits)
            StartCoroutine(TargetsUpdater());
    }

    private void ResetDestroyTime()
    {
        DestroyTime = null;

        TimeSpan lifeTime;
        Template.Options.TryGetOption(Aoe.TemplateOption.LifeTime, out lifeTime,
            TimeSpan.FromSeconds(1), true);
        LifeTime = (float) lifeTime.TotalSeconds;

        // While rain is active, zones carrying fire damage last at most half a second; a 3 s
        // template lifetime becomes 0.5 s.
        if (RainEffect.Active && Template.IsHaveEffect<AoeEffect_zoneFireDamage>())
        {
            LifeTime = Mathf.Min(LifeTime, 0.5f);
        }

        // A zero lifetime means the zone never expires by itself: any pending destroy coroutine is
        // stopped and DestroyTime stays null.
        if (LifeTime == 0)
        {
            if (DestroyCoroutine != null)
            {
                StopCoroutine(DestroyCoroutine);
                DestroyCoroutine = null;
            }
        }
        else
        {
            DestroyTime = Time.fixedTime + LifeTime;
            // A running coroutine is reused and simply reads the new DestroyTime, so the deadline
            // moves instead of a second timer starting.
            if (DestroyCoroutine == null)
                DestroyCoroutine = StartCoroutine(DelayDestroy());
        }
    }

    private IEnumerator DelayDestroy()
    {
        // Checks once per fixed step; a 2 s lifetime set at fixedTime 10 destroys the object at
        // the first step where fixedTime reaches 12.
        while (Time.fixedTime < DestroyTime)
            yield return WaitFor.FixedUpdate;
        if (gameObject != null)
            Destroy(gameObject);
    }

    private void OnUnitDied(ICommonBehaviour obj)
    {
        Visitors.Remove(obj);
    }

    private IEnumerator TargetsUpdater()
    {
        while (true)
        {
            // Holds the first scan back for as long as TargetsUpdaterStartDelayed is true.
            if (!TargetsUpdaterStartDelayed)
                break;
            yield return WaitFor.FixedUpdate;
        }

        float interval;
        Template.Options.TryGetOption(Aoe.TemplateOption.TargetsUpdateDelay, out interval, 1f, true);

        // Only the first TargetsUpdated call passes true; every later scan passes false.
        bool isTargetsCollectionChanged = true;

        UnitRegister unitRegister = GameController.Instance.UnitRegister;
        while (true)
        {
            List<ICommonBehaviour> targetsInArea = unitRegister.Units.Where(c => IsObjectInZone(c)).ToList();
            // New targets are measured against the previous scan's list, before that list is
            // replaced.
            List<ICommonBehaviour> newTargets = targetsInArea.Where(c => !TargetsInArea.Contains(c)).ToList();
            TargetsInArea = targetsInArea;
            TargetsUpdated(this, isTargetsCollectionChanged);

            isTargetsCollectionChanged = false;

            foreach (var newTarget in newTargets)
            {
                bool isTargetAlreadyFound = Visitors.Contains(newTarget);
                TargetAppeared(this, newTarget, !isTargetAlreadyFound);
                Visitors.Add(newTarget);
            }

            // Counts fixed steps until the interval has passed; with interval 1 and fixedDeltaTime
            // 0.02, that is 50 steps.
            float waitT = 0;
            while (waitT < interval)
            {
                waitT += Time.fixedDeltaTime;
                yield return WaitFor.FixedUpdate;
            }
        }
    }

    private bool IsObjectInVerticalMeleeZone(IBounds obj)
    {
        float objFront = obj.Front;
        float objBack = obj.Back;
        // Front and Back are the zone's z extent, HalfSize.y on either side of its position.
        bool isIntersection = UnitMath.GetIntersectionSizeOf2Segments(objFront, objBack, Front, Back) >= 0;
        return isIntersection;
    }

    public UnityEngine.Vector3 XYZ
    {
        get { return transform.position; }
        set { transform.position = value; }
    }

    public float Left => XYZ.x - HalfSize.x;
    public float Right => XYZ.x + HalfSize.x;
    public float Front => XYZ.z - HalfSize.y;
    public float Back => XYZ.z + HalfSize.y;

    public Vector2 HalfSize
    {
        get
        {
            // The half size is read from the template on first access and cached; a missing option
            // gives a zero size.
            if (!WasHalfSizeLoaded)
            {
                WasHalfSizeLoaded = true;
                Vector2 t;
                Template.Options.TryGetOption(Aoe.TemplateOption.HalfSize, out t, Vector2.zero, true);
                LoadedHalfSize = t;
            }
            return LoadedHalfSize;
        }
    }

    public bool IsObjectInZone(IBounds obj)
    {
        float objLeft = obj.Left;
        float objRight = obj.Right;

        // An object counts as inside only when both its x span and its z span intersect the
        // zone's.
        bool isInHorZone = UnitMath.GetIntersectionSizeOf2Segments(objLeft, objRight, Left, Right) >= 0;
        if (isInHorZone && IsObjectInVerticalMeleeZone(obj))
            return true;
        return false;
    }

    public void RaiseEvent(Aoe.Event eventType)
    {
        EventRaised(this, eventType);
    }
}
