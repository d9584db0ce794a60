/*
 * Runs a subclass's DoWork on a thread-pool thread and retries failed results after a doubling
 * delay, stopping on success, on an exception or at the retry limit. The outcome is exposed
 * through Result and the volatile IsDone flag so that another thread can poll it. Start may be
 * called only once. Waits between retries sleep on exitLock, so CancelAndWaitUntilDone can wake
 * them by pulsing that lock. The worker then records a failure, sets isDone and pulses back to
 * release the caller that is canceling.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Debug = UnityEngine.Debug;

public abstract class ThreadOperationWithRetry<T>
{
    public struct OperationResult
    {
        public bool IsSuccess { get; set; }
        public T Result { get; set; }
    }

    object exitLock = new object();
    int maxRetries;
    TimeSpan firstRetryTimeout;
    bool isStarted;
    /// <summary>
    /// These flags are volatile because other threads read them through properties without taking
    /// the lock.
    /// </summary>
    volatile bool isCanceling;
    volatile bool isDone;
    volatile bool didRetry;

    protected abstract OperationResult DoWork();

    public ThreadOperationWithRetry(int maxRetries, TimeSpan firstRetryTimeout)
    {
        this.maxRetries = maxRetries;
        this.firstRetryTimeout = firstRetryTimeout;
    }

    public bool IsDone => isDone;
    public bool DidRetry => didRetry;
    public OperationResult Result { get; private set; }
    protected bool IsCanceling => isCanceling;
    protected object ExitLock => exitLock;

    public void Start()
    {
        // A second call throws, so each instance runs at most once.
        if (isStarted)
            throw new Exception();

        isStarted = true;

        ThreadPool.QueueUserWorkItem((object s) =>
        {
            int retryCount = 0;
            while (true)
            {
                var sw = Stopwatch.StartNew();
                OperationResult result;
                try
                {
                    // An exception ends the loop at once with a failed result and is not retried.
                    result = DoWork();
                }
                catch (Exception e)
                {
                    Debug.Log("ThreadOperationWithRetry exception in func: " + e);
                    this.Result = new OperationResult { IsSuccess = false };
                    break;
                }

                sw.Stop();
                Debug.Log("ThreadOperationWithRetry, thread func duration: " + sw.Elapsed);

                if (result.IsSuccess)
                {
                    this.Result = result;
                    break;
                }

                // With maxRetries 2, retryCount reaches 2 after two retries, so a third failure
                // ends the loop.
                if (retryCount >= maxRetries)
                {
                    Debug.Log($"ThreadOperationWithRetry, max retries reached");
                    this.Result = result;
                    break;
                }

                didRetry = true;

                // Uses the count before the increment, so with a 1 s base the delays are 1 s and
                // then 2 s.
                var delay = GetExponentialDelay(firstRetryTimeout, retryCount);
                retryCount++;
                Debug.LogFormat($"ThreadOperationWithRetry, retry #{retryCount}, delay {delay}");
                // Checking isCanceling inside the lock before waiting means a cancel that has
                // already pulsed is not missed.
                lock (exitLock)
                {
                    if (isCanceling)
                        break;

                    Monitor.Wait(exitLock, delay);
                    if (isCanceling)
                        break;
                }
            }

            lock (exitLock)
            {
                // A cancel replaces any result, including a success from the final attempt.
                if (isCanceling)
                    this.Result = new OperationResult { IsSuccess = false };

                isDone = true;
                Monitor.PulseAll(exitLock);
            }
        });
    }

    public void CancelAndWaitUntilDone()
    {
        lock (exitLock)
        {
            isCanceling = true;
            Monitor.PulseAll(exitLock);
            // The loop keeps waiting until the worker has actually set isDone under the lock.
            while (!isDone)
            {
                Monitor.Wait(exitLock);
            }
        }
    }

    TimeSpan GetExponentialDelay(TimeSpan firstRetryDelay, int retryCount)
    {
        // Computes firstRetryDelay × 2^retryCount in ticks; for example, retryCount 3 with a
        // one-second base gives eight seconds.
        var delay = TimeSpan.FromTicks((long)(firstRetryDelay.Ticks * Math.Pow(2, retryCount)));
        return delay;
    }
}
