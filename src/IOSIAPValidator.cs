/*
 * Validates the iOS App Store receipt through a remote endpoint and remembers which transaction
 * ids the last successful reply listed. CheckReachability sends a GET probe and caches a positive
 * answer for five minutes. ValidateAppReceipt reads the device receipt, and CoValidateAppReceipt
 * posts it as a multipart form signed with an MD5 of the receipt, the secret and a random salt.
 * ParseJson checks the reply's status, environment and bundle id and extracts transaction ids into
 * validTransactionIds, which IsTransactionValid searches. A failed validation clears the
 * reachability timestamp, so the next check probes again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using JetBrains.Annotations;
using Leaderboards;
using Newtonsoft.Json.Linq;
using Plugins;
using UnityEngine;
using UnityEngine.Networking;
using Utils;
using Debug = UnityEngine.Debug;

public class IOSIAPValidator : IIOSIAPValidator
{
    public enum ValidationResult
    {
        Success,
        Failed,
        Cancelled
    }

    public enum ReceiptType
    {
        Production,
        Sandbox
    }

    private const int SaltLength = 32;
    private readonly string appBundleID;
    private readonly List<char> alphaNumericChars = new List<char>();
    /// <summary>
    /// Used only as the middle part of the MD5 base string in CoValidateAppReceipt.
    /// </summary>
    private readonly string secret;

    private bool isReachable;
    /// <summary>
    /// MinValue stands for never checked, and setting the field back to it forces IsReachable to
    /// false.
    /// </summary>
    private DateTime lastReachabilityCheckDate = DateTime.MinValue;
    private UnityWebRequest reachabilityRequest;
    private UnityWebRequest validationRequest;

    private MonoBehaviour coroutineParent;

    /// <summary>
    /// Replaced as a whole by each validation reply, and with an empty list when parsing fails.
    /// </summary>
    private List<string> validTransactionIds = new List<string>();
    private string lastReceiptBase64 = string.Empty;

    private readonly RandomNumberGenerator random = RandomNumberGenerator.Create();

    private static readonly TimeSpan CheckTimeInterval = TimeSpan.FromMinutes(5);

    public IOSIAPValidator(string appBundleID, MonoBehaviour coroutineParent)
    {
        this.appBundleID = appBundleID;
        this.coroutineParent = coroutineParent;

        secret = new StringBuilder("SECRET_PART_1_PLACEHOLDER").Append("SECRET_PART_2_PLACEHOLDER").ToString();

        alphaNumericChars = new List<char>(2 * 26 + 10);
        for (var c = 'a'; c <= 'z'; c++)
        {
            alphaNumericChars.Add(c);
        }

        for (var c = 'A'; c <= 'Z'; c++)
        {
            alphaNumericChars.Add(c);
        }

        for (var c = '0'; c <= '9'; c++)
        {
            alphaNumericChars.Add(c);
        }
    }

    public bool IsReachable
    {
        // Duration() takes the absolute gap, so a timestamp up to five minutes on either side of
        // now counts as fresh.
        get { return isReachable && (DateTime.Now - lastReachabilityCheckDate).Duration() < CheckTimeInterval; }
    }

    public void CheckReachability(string productId, Action<bool> onCompleted)
    {
        if (IsReachable)
        {
            onCompleted(true);
            return;
        }

        coroutineParent.StartCoroutine(CoCheckReachability(onCompleted));
    }

    private static string GetReachabilityURL()
    {
        return "https://v2.iapvalidation.example";
    }

    private static string GetValidationURL()
    {
        return "https://v2.iapvalidation.example/prilevio";
    }

    private IEnumerator CoCheckReachability(Action<bool> onCompleted)
    {
        var url = GetReachabilityURL();
        var userId = SyncManager.Instance.UserId;

        using(reachabilityRequest = UnityWebRequest.Get(url))
        {
            reachabilityRequest.SetRequestHeader("UserId", userId);
            yield return reachabilityRequest.SendWebRequest();

            var statusCode = reachabilityRequest.GetStatusCode();

            // 200 or 403 counts as reachable; any other status sets isReachable to false and keeps
            // the old timestamp.
            isReachable = statusCode == 200 || statusCode == 403;

            if (isReachable)
            {
                lastReachabilityCheckDate = CurrentTime.Instance.Date;
            }

            onCompleted(isReachable);
        }

        // Cleared after the using block has disposed the request, so the field is non-null only
        // while a probe is running.
        reachabilityRequest = null;
    }

    public void ValidateAppReceipt(Action<ValidationResult, ReceiptType> onCompleted)
    {
        var receiptBase64 = IOSNSBundle.GetBase64EncodedAppStoreReceipt();

        // A missing or empty receipt returns without invoking onCompleted, so the caller gets no
        // answer in that case.
        if (string.IsNullOrEmpty(receiptBase64))
        {
            Log("StoreService.ValidateAppReceipt, empty receipt");
            return;
        }

        // The receipt is logged in the pieces StringUtils.SplitString returns for 750, with one
        // Log call per piece.
        var lines = StringUtils.SplitString(receiptBase64, 750);

        Log("StoreService.ValidateAppReceipt, receipt:");
        for (var i = 0; i < lines.Length; i++)
        {
            Log(lines[i]);
        }

        coroutineParent.StartCoroutine(CoValidateAppReceipt(receiptBase64, onCompleted));
    }

    private IEnumerator CoValidateAppReceipt(string receiptBase64,
        Action<ValidationResult, ReceiptType> onCompleted)
    {
        // The finally block clears validationRequest whether the coroutine finishes or throws.
        try
        {
            // Recorded before the request is sent, so it holds the receipt even when validation
            // then fails.
            lastReceiptBase64 = receiptBase64;

            var url = GetValidationURL();
            var headers = new Dictionary<string, string>();
            headers.Add("Content-type", "application/json");

            var salt = GenerateSalt();

            var formData = new List<IMultipartFormSection>();
            formData.Add(new MultipartFormDataSection("bundle", appBundleID));
            // Only non-empty ids are added, so the form carries anywhere from none to all four id
            // fields.
            AddUserIds(formData);

            formData.Add(new MultipartFormDataSection("receipt", receiptBase64));
            formData.Add(new MultipartFormDataSection("salt", salt));

            // The same salt is both sent in the form and folded into the key, which ties the key
            // to this request.
            var baseString = $"{receiptBase64}|{secret}|{salt}";
            var key = StringUtils.GetMD5(baseString);
            formData.Add(new MultipartFormDataSection("key", key));

            Log("CoValidateAppReceipt, url: " + url);
            using(validationRequest = UnityWebRequest.Post(url, formData))
            {
                yield return validationRequest.SendWebRequest();

                var statusCode = validationRequest.GetStatusCode();
                var successResponse = statusCode == 200;

                if (successResponse)
                {
                    var jsonString = validationRequest.downloadHandler.text;

                    Log("CoValidateAppReceipt, raw response: " + jsonString);

                    var receiptType = ReceiptType.Production;

                    // ParseJson writes straight into validTransactionIds through the out
                    // parameter, so on failure the field already holds an empty list.
                    if (!ParseJson(jsonString, out validTransactionIds, out receiptType))
                    {
                        Log("CoValidateAppReceipt, Json parsing error. Will proceed with the validation on server");
                        // Zeroing the timestamp makes IsReachable false, so the next
                        // CheckReachability sends a new probe.
                        lastReachabilityCheckDate = DateTime.MinValue;
                        onCompleted(ValidationResult.Failed, ReceiptType.Production);
                    }
                    else
                    {
                        Log(
                            $"CoValidateAppReceipt success! count:{validTransactionIds.Count} receiptType:{receiptType}");
                        for (var i = 0; i < validTransactionIds.Count; i++)
                        {
                            Log($"    id[{i}]: {validTransactionIds[i]}");
                        }

                        lastReachabilityCheckDate = CurrentTime.Instance.Date;
                        onCompleted(ValidationResult.Success, receiptType);
                    }
                }
                else
                {
                    Log("CoValidateAppReceipt, invalid response, setting CheckedReachability to false");
                    lastReachabilityCheckDate = DateTime.MinValue;
                    onCompleted(ValidationResult.Failed, ReceiptType.Production);
                }
            }
        }
        finally
        {
            validationRequest = null;
        }
    }

    private void AddUserIds(List<IMultipartFormSection> formData)
    {
        AddUserId(formData, "userId", SyncManager.Instance.UserId);
        AddUserId(formData, "gameCenterId", LeaderboardService.Instance.PlayerId);
        AddUserId(formData, "facebookId", FacebookManager.FbLogin.UserId);
        AddUserId(formData, "cognitoId", AWSCognito.Instance.IdentityId);
    }

    private void AddUserId(List<IMultipartFormSection> formData, string key, [CanBeNull] string userId)
    {
        if (!string.IsNullOrEmpty(userId))
        {
            formData.Add(new MultipartFormDataSection(key, userId));
        }
    }

    /// <summary>
    /// Returns true only for an integer status of 0 and a receipt whose bundle_id matches
    /// appBundleID ordinally; environment and in_app are optional.
    /// </summary>
    private bool ParseJson(string jsonString, out List<string> transactionIds, out ReceiptType receiptType)
    {
        transactionIds = new List<string>();
        receiptType = ReceiptType.Production;

        JObject jRoot = null;
        try
        {
            jRoot = JObject.Parse(jsonString);
        }
        catch (Exception e)
        {
            Log("CoValidateAppReceipt.ParseJson, json parse error: " + e.Message);
            return false;
        }


        JToken jNode;
        // A status that is missing, a string or a float makes the parse fail.
        if (!jRoot.TryGetValue("status", out jNode) || jNode.Type != JTokenType.Integer)
            return false;

        var status = Convert.ToInt64(((JValue)jNode).Value);
        // 21007 gets its own log line but still returns false, like any other non-zero status.
        if (status == 21007)
        {
            Log(
                "CoValidateAppReceipt.ParseJson, code 21007 is expected to be handled by server");
            return false;
        }

        if (status != 0)
        {
            Log("CoValidateAppReceipt.ParseJson failed, receipt status: " + status);
            return false;
        }

        string environment;
        if (jRoot.TryGetValue("environment", out jNode) && jNode.Type == JTokenType.String)
        {
            environment = jNode.ToString();
            // Only the exact string "Sandbox" switches the type; any other or missing environment
            // stays Production.
            if (environment.Equals("Sandbox"))
            {
                receiptType = ReceiptType.Sandbox;
            }
        }

        if (!jRoot.TryGetValue("receipt", out jNode) || jNode.Type != JTokenType.Object)
            return false;

        var jReceipt = (JObject)jNode;
        if (!jReceipt.TryGetValue("bundle_id", out jNode) || jNode.Type != JTokenType.String)
            return false;

        var bundleId = jNode.ToString();
        if (!appBundleID.Equals(bundleId, StringComparison.Ordinal))
        {
            Log("CoValidateAppReceipt.ParseJson failed, bundleId mismatch: " + bundleId);
            return false;
        }

        if (!jReceipt.TryGetValue("in_app", out jNode) || jNode.Type != JTokenType.Array)
        {
            // A missing in_app array still counts as success with an empty id list, so every
            // IsTransactionValid call then returns false.
            return true;
        }

        var jInApp = (JArray)jNode;
        // Entries that are not objects, or that lack a string transaction_id, are skipped;
        // duplicate ids are kept.
        foreach (var transaction in jInApp)
        {
            if (transaction.Type != JTokenType.Object)
                continue;

            var jTransaction = (JObject)transaction;
            if (!jTransaction.TryGetValue("transaction_id", out jNode) || jNode.Type != JTokenType.String)
                continue;

            var transactionId = jNode.ToString();
            transactionIds.Add(transactionId);
        }

        return true;
    }

    public bool IsTransactionValid(string transactionId)
    {
        // Linear ordinal search over the ids from the last successful reply; before any reply the
        // list is empty and this returns false.
        var item = validTransactionIds.Find(t => t.Equals(transactionId, StringComparison.Ordinal));
        return item != null;
    }

    /// <summary>
    /// Each of the 32 random bytes is taken modulo 62 into a–z, A–Z, 0–9; for example, byte 255
    /// gives 255 % 62 = 7, which is 'h'.
    /// </summary>
    private string GenerateSalt()
    {
        var sb = new StringBuilder(SaltLength);
        var randomBytes = new byte[SaltLength];
        random.GetBytes(randomBytes);
        for (var i = 0; i < SaltLength; i++)
        {
            sb.Append(alphaNumericChars[randomBytes[i] % alphaNumericChars.Count]);
        }

        return sb.ToString();
    }

    /// <summary>
    /// When Game.IsAppStore is true, messages go to Unity's Debug.Log; otherwise they go to
    /// IOSLogger.
    /// </summary>
    private void Log(string message)
    {
        if (Game.IsAppStore)
        {
            Debug.Log(message);
        }
        else
        {
            IOSLogger.Log(message);
        }
    }
}
