/*
 * Implements the validator interface without any network access. Reachability turns true after a
 * short delay, and receipt validation succeeds after half a second, except that non-production
 * builds can force failures through a saved counter. IsTransactionValid reports the outcome of the
 * latest validation instead of checking the given id.
 */
using System;
using System.Collections;
using UnityEngine;

public class IOSIAPValidatorFake : IIOSIAPValidator
{
    private MonoBehaviour coroutinesParent;

    /// <summary>
    /// Starts as Cancelled, so IsTransactionValid returns false until a validation has completed
    /// with Success.
    /// </summary>
    private IOSIAPValidator.ValidationResult lastResult = IOSIAPValidator.ValidationResult.Cancelled;

    public IOSIAPValidatorFake(MonoBehaviour coroutinesParent)
    {
        this.coroutinesParent = coroutinesParent;
    }

    public bool IsReachable { get; private set; }

    public void CheckReachability(string productId, Action<bool> onCompleted)
    {
        Debug.Log("IOSIAPValidatorFake.CheckReachability");
        coroutinesParent.StartCoroutine(CoCheckReachability(onCompleted));
    }

    private IEnumerator CoCheckReachability(Action<bool> onCompleted)
    {
        // Once reachable, the callback fires on the coroutine's first step with no wait; the first
        // call waits 0.1 s.
        if (IsReachable)
        {
            onCompleted(true);
        }
        else
        {
            yield return new WaitForSeconds(0.1f);
            IsReachable = true;
            onCompleted(true);
        }
    }

    public bool IsTransactionValid(string transactionId)
    {
        var result = lastResult == IOSIAPValidator.ValidationResult.Success;
        Debug.Log($"IOSIAPValidatorFake.IsTransactionValid returning {result}");

        return result;
    }

    public void ValidateAppReceipt(Action<IOSIAPValidator.ValidationResult, IOSIAPValidator.ReceiptType> onCompleted)
    {
        Debug.Log("IOSIAPValidatorFake.ValidateAppReceipt");
        coroutinesParent.StartCoroutine(CoValidateAppReceipt(onCompleted));
    }

    private IEnumerator CoValidateAppReceipt(
        Action<IOSIAPValidator.ValidationResult, IOSIAPValidator.ReceiptType> onCompleted)
    {
        // Reset first so that IsTransactionValid returns false during the 0.5 s wait.
        lastResult = IOSIAPValidator.ValidationResult.Cancelled;

        yield return new WaitForSeconds(0.5f);

        IOSIAPValidator.ValidationResult result;

        // Each forced failure uses up one count: a counter of 2 yields two Failed results, then
        // Success.
        if (!Game.IsProduction && Settings.Instance.LocalSave.FailIAPValidationCounter > 0)
        {
            Debug.Log("IOSIAPValidatorFake, simulating validation fail");
            result = IOSIAPValidator.ValidationResult.Failed;
            Settings.Instance.LocalSave.FailIAPValidationCounter--;
        }
        else
        {
            result = IOSIAPValidator.ValidationResult.Success;
        }

        lastResult = result;
        Debug.Log($"IOSIAPValidatorFake.CoValidateAppReceipt returning {result}");
        onCompleted(result, IOSIAPValidator.ReceiptType.Sandbox);
    }
}
