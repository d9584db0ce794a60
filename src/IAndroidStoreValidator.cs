using System;

/// <summary>
/// Checks an Android purchase with the validation server before it counts as bought.
/// </summary>
public interface IAndroidStoreValidator
{
    /// <summary>
    /// callback(checked, valid): checked is false when the server could not answer.
    /// </summary>
    void AddNewTransaction(string transactionId, string product, string token, string payload,
        string originalJson, string signature, Action<bool, bool> callback);
}
