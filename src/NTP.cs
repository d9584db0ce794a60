/*
 * Keeps one persistent component that supplies the current date, either from the device clock or
 * by running an NTPOperation on a pool thread that allows two retries with a one-second first
 * delay. RequestDate starts at most one operation at a time. CoWaitForOperation polls that
 * operation every frame, fires the retry callback once, copies a successful result into Date and
 * then clears the operation so that a new request can start. Setting Date raises the static
 * DateChanged event. Quitting or destroying the component cancels and waits for any running
 * operation, and every request after that returns without doing anything.
 */
using System;
using System.Collections;
using UnityEngine;

public class NTP : MonoBehaviour
{
    [SerializeField] string ntpServer = "pool.ntp.org";
    [SerializeField] int ntpPort = 123;

    NTPOperation operation;
    System.Random random = new System.Random();
    DateTime date;
    bool isQuitting;

    /// <summary>
    /// Starts with an empty handler so the Date setter can invoke it without a null check.
    /// </summary>
    public static event Action<DateTime> DateChanged = (date) => { };
    public static NTP Instance { get; private set; }
    public bool IsDateValid { get; private set; }
    public bool IsSuccess { get; private set; }

    bool UseComputerClock => Utils.Platform.IsWSA || Settings.Instance.LocalSave.IsTimeFromDeviceOn;

    public DateTime Date
    {
        get => date;
        private set
        {
            date = value;
            DateChanged(value);
        }
    }

    void Awake()
    {
        // A later duplicate destroys its own object and leaves the first instance registered.
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);

        Game.Instance.ApplicationQuitting += OnApplicationQuitting;
    }

    void OnDestroy()
    {
        Game.Instance.ApplicationQuitting -= OnApplicationQuitting;
        StopThread();
    }

    void OnApplicationQuitting()
    {
        StopThread();
    }

    void StopThread()
    {
        // This flag makes the method run only once, and it also makes every later RequestDate and
        // CoRequestDate return early.
        if (isQuitting)
            return;

        isQuitting = true;
        if (operation != null)
        {
            Debug.Log($"NTP.StopThread, stopping active operation");
            // This blocks the main thread until the pool thread finishes, waking it first if it is
            // sleeping between retries.
            operation.CancelAndWaitUntilDone();
        }
    }

    public void RequestDate(Action onNTPRetry = null)
    {
        if (!this.isActiveAndEnabled || isQuitting)
            return;

        if (UseComputerClock)
        {
            SetDateFromComputerClock();
            return;
        }

        Debug.Log($"NTP.RequestDate");

        // A request made while an operation is running is ignored, and the callback passed with it
        // is never invoked.
        if (operation == null)
        {
            IsSuccess = false;
            // maxRetries 2 means up to three attempts, separated by delays of 1 s and then 2 s.
            operation = new NTPOperation(Instance.ntpServer, Instance.ntpPort,
                            Instance.random, maxRetries: 2, firstRetryTimeout: TimeSpan.FromSeconds(1));
            operation.Start();
            StartCoroutine(CoWaitForOperation(onNTPRetry));
        }
    }

    public IEnumerator CoRequestDate(Action onNTPRetry = null)
    {
        if (this.isActiveAndEnabled && !isQuitting)
        {
            if (UseComputerClock)
            {
                SetDateFromComputerClock();
            }
            else
            {
                RequestDate(onNTPRetry);
                // Waits until CoWaitForOperation clears the operation, including one that an
                // earlier request started.
                while (operation != null)
                    yield return null;

                Debug.Log($"NTP.CoRequestDate done");
            }
        }
    }

    IEnumerator CoWaitForOperation(Action onNTPRetry)
    {
        while (!operation.IsDone)
        {
            // Invoked at most once, on the first frame after the pool thread reports a retry.
            if (onNTPRetry != null && operation.DidRetry)
            {
                onNTPRetry();
                onNTPRetry = null;
            }
            yield return null;
        }

        var result = operation.Result;
        IsSuccess = result.IsSuccess;
        // On failure, Date and IsDateValid keep their previous values; only IsSuccess becomes
        // false.
        if (result.IsSuccess)
        {
            IsDateValid = true;
            Date = result.Result;
        }

        // Clearing it lets the next RequestDate start a new operation and ends the wait in
        // CoRequestDate.
        operation = null;
    }

    void SetDateFromComputerClock()
    {
        IsSuccess = true;
        IsDateValid = true;
        this.Date = DateTime.UtcNow;
    }
}
