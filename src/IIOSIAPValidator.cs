using System;

/// <summary>
/// Checks purchases with the validation server: whether it can be reached, whether a transaction
/// was accepted, and the app receipt.
/// </summary>
public interface IIOSIAPValidator
{
    bool IsReachable { get; }

    void CheckReachability(string productId, Action<bool> onCompleted);

    bool IsTransactionValid(string transactionId);

    void ValidateAppReceipt(Action<IOSIAPValidator.ValidationResult, IOSIAPValidator.ReceiptType> onCompleted);
}
