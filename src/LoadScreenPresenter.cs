/*
 * Runs a loading screen while ConfigAndDateLoader fetches the date, config and localization, and
 * then rebuilds the active set through SetManager. BeginLoading shows the view and starts a loop
 * coroutine on the view's MonoBehaviour. That loop runs one loading attempt after another until an
 * attempt no longer asks for a retry, then calls Finish. Finish either hides the view and raises
 * Finished, or shows an error with a retry button. A pause reported through OnApplicationPaused
 * during an attempt marks the NTP date as stale. That attempt then waits for the game to unpause
 * and asks the loop for another attempt. OnButtonClicked restarts loading only after the loader
 * has failed.
 */
using System;
using System.Collections;
using UnityEngine;

public class LoadScreenPresenter : ILoadScreenPresenter
{
    /// <summary>
    /// True from the loop coroutine's first step until after Finish; while it is set, BeginLoading
    /// only logs a warning.
    /// </summary>
    private bool isLoadingLoopActive;
    /// <summary>
    /// True only while an attempt is waiting on the loader or the set change, which is the window
    /// in which a pause marks the date stale.
    /// </summary>
    private bool isLoadingAttemptActive;
    /// <summary>
    /// Becomes true after the first successful set change; its negation is passed to CoChangeSet,
    /// so only the first success passes true.
    /// </summary>
    private bool didLoadOnce;
    /// <summary>
    /// Set by OnApplicationPaused and reset at the start of each attempt; checked once the
    /// attempt's work is done.
    /// </summary>
    private bool ntpDateBecameStale;
    private bool withProgressBar;
    /// <summary>
    /// Written by an attempt and read by the loop, which repeats while it is true.
    /// </summary>
    private bool needRetryLoadingAttempt;
    /// <summary>
    /// Handle of the delayed slow-loading indicator, or null when it is not running; both that
    /// coroutine and StopNTPSlowLoadingCoroutine clear it.
    /// </summary>
    private Coroutine coShowNTPSlowLoadingIndicatorAfterDelay;

    /// <summary>
    /// Starts with an empty handler so Finish can invoke it without a null check.
    /// </summary>
    public event Action Finished = () => { };

    public ILoadScreen View { get; private set; }

    public LoadScreenPresenter(ILoadScreen view)
    {
        View = view;
    }

    public void BeginLoading(bool withProgressBar)
    {
        if (isLoadingLoopActive)
        {
            Debug.LogWarning($"{nameof(LoadScreenPresenter)}.{nameof(BeginLoading)}, already loading");
            return;
        }

        this.withProgressBar = withProgressBar;
        View.Show(withProgressBar);

        // The coroutine lives on the view's MonoBehaviour, so Unity stops it if that object is
        // deactivated or destroyed.
        View.MonoBehaviour.StartCoroutine(CoLoadingLoop());
    }

    private IEnumerator CoLoadingLoop()
    {
        isLoadingLoopActive = true;

        do
        {
            needRetryLoadingAttempt = false;

            // Steps the attempt enumerator by hand and yields each value, so the nested attempt
            // runs inside this coroutine's frames.
            var loadingAttempt = CoLoadingAttempt();
            while (loadingAttempt.MoveNext())
            {
                yield return loadingAttempt.Current;
            }

            // Show progress now, as we need to download config and other new stuff first. If we do this too early(say after first date edit)
            // our progress bar will not work properly when loading will start again after unpaused.
            if (needRetryLoadingAttempt)
            {
                withProgressBar = true;
            }
        }
        while (needRetryLoadingAttempt);
        Debug.Log("LoadScreenPresenter.CoLoadingLoop::::::::::::::"+ConfigAndDateLoader.Instance.AllLoadStatus);
        // Only a combined Success status counts; any other final status shows the retry screen.
        Finish(ConfigAndDateLoader.Instance.AllLoadStatus == ConfigAndDateLoader.LoadOperation.Success);

        // Cleared after Finish, so a Finished handler that calls BeginLoading is still refused
        // with a warning.
        isLoadingLoopActive = false;
    }

    private IEnumerator CoLoadingAttempt()
    {
        isLoadingAttemptActive = true;
        ntpDateBecameStale = false;

        // Resets the view for a fresh attempt; withProgressBar may have been switched on by
        // OnNTPRetry or by a retry.
        View.SetButtonEnabled(false);
        View.SetText(LocalizationManager.Instance.Get("gui.loadingBarText"));
        View.Show(withProgressBar);
        View.SetSlowLoadingIndicatorVisible(false);
        Debug.Log("A33333333333333333333333333:" + ConfigAndDateLoader.Instance.AllLoadStatus);
        // Starts the loader only if it isn't already running; otherwise this attempt just polls
        // the load that is in progress.
        if (ConfigAndDateLoader.Instance.AllLoadStatus != ConfigAndDateLoader.LoadOperation.InProgress)
        {
            coShowNTPSlowLoadingIndicatorAfterDelay = View.MonoBehaviour.StartCoroutine(CoShowNTPSlowLoadingIndicatorAfterDelay());
            // The first callback hides the pending slow indicator, and the second turns on the
            // progress bar when the loader retries NTP.
            ConfigAndDateLoader.Instance.BeginLoading(StopNTPSlowLoadingCoroutine, OnNTPRetry);
        }

        var progressItems = new System.Collections.Generic.List<string>();
        Debug.Log("A11111111111111111111111:" + ConfigAndDateLoader.Instance.AllLoadStatus);
        // Polls once per frame and lists the parts still pending; for example, a date in progress
        // plus missing l10n shows "Loading: date, l10n".
        while (ConfigAndDateLoader.Instance.AllLoadStatus == ConfigAndDateLoader.LoadOperation.InProgress)
        {
            progressItems.Clear();
            if(ConfigAndDateLoader.Instance.DateLoadStatus == ConfigAndDateLoader.LoadOperation.InProgress)
                progressItems.Add("date");
            if(!ConfigAndDateLoader.Instance.IsConfigLoaded)
                progressItems.Add("config");
            if(!ConfigAndDateLoader.Instance.IsL10nLoaded)
                progressItems.Add("l10n");
            var progressMessage = $"Loading: {string.Join(", ", progressItems.ToArray())}";
            View.SetDebugText(progressMessage);
            View.SetProgress(ConfigAndDateLoader.Instance.GetProgress());
            yield return null;
        }

        // Stops the indicator once loading has ended, whatever the outcome; this does nothing if
        // the handle is already null.
        StopNTPSlowLoadingCoroutine();
        Debug.Log("A222222222222222222221:" + ConfigAndDateLoader.Instance.AllLoadStatus);
        if (ConfigAndDateLoader.Instance.AllLoadStatus == ConfigAndDateLoader.LoadOperation.Success)
        {
            View.SetProgress(1f);
            View.SetDebugText("Loaded");
            // Gives the full bar one frame on screen before the set change starts.
            yield return null;

            // Drives the set change frame by frame and shows each non-null progress message.
            var cachedDrawMapProgress = SetManager.Instance.CoChangeSet(SetManager.Instance.ActiveSet, null, !didLoadOnce);
            while (cachedDrawMapProgress.MoveNext())
            {
                var drawMapProgress = cachedDrawMapProgress.Current;
                if (drawMapProgress != null)
                {
                    View.SetDebugText(drawMapProgress.Message);
                }
                yield return null;
            }

            didLoadOnce = true;
        }

        isLoadingAttemptActive = false;

        // A pause during the attempt makes the attempt wait until the game is active again and
        // then request another attempt, which the loop runs with the progress bar on.
        if (ntpDateBecameStale)
        {
            View.SetDebugText("Activate game to request NTP date!");
            while (Game.Instance.IsPaused)
            {
                yield return null;
            }
            Debug.Log("LoadScreenPresenter, retrying after game had been paused");
            needRetryLoadingAttempt = true;
        }
    }

    /// <summary>
    /// Checks the MonoBehaviour too, since the view's object may already be destroyed when the
    /// loader calls back.
    /// </summary>
    private void StopNTPSlowLoadingCoroutine()
    {
        if (coShowNTPSlowLoadingIndicatorAfterDelay != null && View.MonoBehaviour != null)
        {
            View.MonoBehaviour.StopCoroutine(coShowNTPSlowLoadingIndicatorAfterDelay);
            coShowNTPSlowLoadingIndicatorAfterDelay = null;
        }
    }

    /// <summary>
    /// Shows the slow-loading indicator only if the load is still running after the WaitFor.Second
    /// wait, because both stop paths cancel it first.
    /// </summary>
    private IEnumerator CoShowNTPSlowLoadingIndicatorAfterDelay()
    {
        yield return WaitFor.Second;
        if (!View.IsDestroyed)
        {
            View.SetSlowLoadingIndicatorVisible(true);
        }
        coShowNTPSlowLoadingIndicatorAfterDelay = null;
    }

    /// <summary>
    /// Called by the loader when NTP retries; switches to the progress bar once, and only while the
    /// view exists.
    /// </summary>
    private void OnNTPRetry()
    {
        if (!View.IsDestroyed && !withProgressBar)
        {
            withProgressBar = true;
            View.Show(true);
        }
    }

    /// <summary>
    /// On success, the view is hidden unless MapLoader.KTPlaySetDiscussionRequested has a value, in
    /// which case only the debug text is cleared, and Finished is raised either way. On failure,
    /// the view shows an error and an enabled retry button.
    /// </summary>
    private void Finish(bool isSuccess)
    {
        if (isSuccess)
        {
            if (!MapLoader.KTPlaySetDiscussionRequested.HasValue)
            {
                View.Hide();
            }
            else
            {
                View.SetDebugText(null);
            }

            Finished();
        }
        else
        {
            View.Show(true);
            View.SetText(LocalizationManager.Instance.Get("network.conn_error"));
            View.SetButtonEnabled(true);
            View.SetButtonText(LocalizationManager.Instance.Get("network.retry"));
        }
    }

    public void OnButtonClicked()
    {
        // Retries only after a failure, and with the progress bar on; by then the loop has ended,
        // so BeginLoading isn't refused.
        if (ConfigAndDateLoader.Instance.AllLoadStatus == ConfigAndDateLoader.LoadOperation.Failed)
        {
            BeginLoading(true);
        }
    }

    public void OnApplicationPaused()
    {
        // A pause outside an attempt has no effect on loading.
        if (isLoadingAttemptActive)
        {
            ntpDateBecameStale = true;
        }
    }
}
