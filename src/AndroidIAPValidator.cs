/*
 * Validates Android purchases against a remote HTTP endpoint and keeps a per-transaction verdict
 * in memory. CheckReachability sends a probe request and caches a positive result for a while.
 * AddNewTransaction either answers from the transactionList cache or starts the CheckTransaction
 * coroutine on coroutineParent. CheckTransaction posts the purchase data with a fresh random salt,
 * reads a key from the JSON reply and compares it with an MD5 hash built locally from the payload,
 * a built-in key and the same salt, then records Valid or Invalid. Every request runs as a
 * coroutine, so the given MonoBehaviour must stay active until the callbacks fire.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Billing;
using UnityEngine;
using UnityEngine.Networking;
using Utils;
using Debug = UnityEngine.Debug;

public class AndroidIAPValidator : IIOSIAPValidator, IAndroidStoreValidator
{
    private const string ValidationURL = "https://YOUR_API_ID.execute-api.us-east-1.amazonaws.com/prod/c";
    private const string CheckProductID = "check";
    private const string Part1 = "KEY_PART_1_PLACEHOLDER";
    /// <summary>
    /// Rendered as its decimal digits between Part1 and Part3 when the hash key is assembled in
    /// CheckTransaction.
    /// </summary>
    private const int Part2 = 3;
    private const string Part3 = "KEY_PART_3_PLACEHOLDER";
    private const int ReachabilityInterval = 300;

    public enum ValidationState
    {
        None,
        Valid,
        Invalid
    }

    /// <summary>
    /// Shape of the validation reply; JsonUtility fills the private validationKey field from the
    /// JSON member of the same name because the field is marked SerializeField.
    /// </summary>
    [Serializable]
    private class ValidationData
    {
        [SerializeField] private string validationKey;

        public string ValidationKey
        {
            get { return validationKey; }
        }
    }

    /// <summary>
    /// Request body for both the probe and the purchase check; JsonUtility writes each
    /// SerializeField field as a JSON member named after the field, so renaming a field changes
    /// what is sent.
    /// </summary>
    [Serializable]
    private class PostData
    {
        [SerializeField] private string bundle;
        [SerializeField] private string product;
        [SerializeField] private string token;
        [SerializeField] private string salt;
        [SerializeField] private string originalJson;
        [SerializeField] private string signature;
        [SerializeField] private string userId;
        [SerializeField] private string productId;

        private PostData(string bundle, string product, string token, string salt, string originalJson,
            string signature, string productId)
        {
            this.bundle = bundle;
            this.product = product;
            this.token = token;
            this.salt = salt;
            this.originalJson = originalJson;
            this.signature = signature;
            // The user id is read from SyncManager when the body is built rather than passed in,
            // so it reflects whoever is signed in at send time.
            userId = SyncManager.Instance.UserId;
            this.productId = productId;
        }

        /// <summary>
        /// The probe call passes only bundle, product and productId, which leaves every other
        /// member null.
        /// </summary>
        public static byte[] GetBytes(string bundle, string product, string token = null,
            string salt = null, string originalJson = null, string signature = null, string productId = null)
        {
            var postData = new PostData(bundle, product, token, salt, originalJson, signature, productId);
            var stringData = JsonUtility.ToJson(postData, false);
            return Encoding.UTF8.GetBytes(stringData);
        }
    }

    private const int SaltLength = 32;

    private readonly List<char> alphaNumericChars = new List<char>();

    private string bundleID;
    private MonoBehaviour coroutineParent;
    private DateTime expireReachabilityCheckDate;

    private bool isReachable;
    private Dictionary<string, ValidationState> transactionList = new Dictionary<string, ValidationState>();
    private readonly RandomNumberGenerator random = RandomNumberGenerator.Create();
    private UnityWebRequest checkReachabilityRequest;

    /// <summary>
    /// Builds the 62-character alphabet that GenerateSalt uses, in the order a–z, A–Z, 0–9, so
    /// index 0 is 'a', 26 is 'A' and 52 is '0'.
    /// </summary>
    public AndroidIAPValidator(string bundleID, MonoBehaviour coroutineParent)
    {
        this.bundleID = bundleID;
        this.coroutineParent = coroutineParent;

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
        // A positive probe counts only until expireReachabilityCheckDate; before the first
        // successful probe isReachable is false, so this returns false.
        get { return isReachable && DateTime.Now < expireReachabilityCheckDate; }
    }


    public void CheckReachability(string productId, Action<bool> onCompleted)
    {
        Debug.Log($"CheckReachability");
        if (IsReachable)
        {
            Debug.Log($"CheckReachability. ok");
            Analytics.Instance.LogEventPurchaseInfo($"CheckReachability", $"Сached value", false);
            onCompleted(true);
            return;
        }

        // On a cache miss the answer comes later from the coroutine, not before this method
        // returns.
        coroutineParent.StartCoroutine(CoCheckReachability(productId, onCompleted));
    }

    private IEnumerator CoCheckReachability(string productId, Action<bool> onCompleted)
    {
        var headers = new Dictionary<string, string>();
        headers.Add(Constants.ContentType, Constants.ApplicationJson);
        headers.Add("UserId", SyncManager.Instance.UserId);

        // The probe reuses the purchase body format, with product set to CheckProductID and the
        // real productId in its own member.
        var bodyRaw = PostData.GetBytes(bundleID, CheckProductID, productId: productId);
        using(checkReachabilityRequest =
            new UnityWebRequest(ValidationURL, UnityWebRequest.kHttpVerbPOST))
        {
            var uploadHandler = new UploadHandlerRaw(bodyRaw);
            uploadHandler.contentType = Constants.ApplicationJson;

            checkReachabilityRequest.uploadHandler = uploadHandler;
            checkReachabilityRequest.downloadHandler = new DownloadHandlerBuffer();
            // The request is aborted after 5 seconds.
            checkReachabilityRequest.timeout = 5;

            foreach (var header in headers)
            {
                checkReachabilityRequest.SetRequestHeader(header.Key, header.Value);
            }

            yield return checkReachabilityRequest.SendWebRequest();

            var statusCode = HttpUtils.GetStatusCode(checkReachabilityRequest);
            // Both 200 and 403 count as reachable; any other status, including no response, falls
            // out of the using block to the unreachable callback.
            if (statusCode == 200 || statusCode == 403)
            {
                isReachable = true;
                expireReachabilityCheckDate = CurrentTime.Instance.UTC.AddSeconds(300);
                Analytics.Instance.LogEventPurchaseInfo($"CheckReachability", $"Success", false);
                onCompleted(true);
                // yield break inside the using block still disposes the request before the
                // coroutine ends.
                yield break;
            }
        }

        Analytics.Instance.LogEventPurchaseInfo($"CheckReachability", $"Validation unreachable", false);
        onCompleted(false);
    }

    /// <summary>
    /// The callback arguments are (answer obtained, transaction valid). A known verdict comes back
    /// at once as true plus the cached result, while an unknown one goes to the server.
    /// </summary>
    public void AddNewTransaction(string transactionId, string product, string token, string payload,
        string originalJson, string signature, Action<bool, bool> callback)
    {
      
        // A new id starts as None, and that is the state that sends it to the server below.
        if (!transactionList.ContainsKey(transactionId))
        {
            transactionList.Add(transactionId, ValidationState.None);
        }

        // Если неизвестно - проверяем митией
        if (transactionList[transactionId] == ValidationState.None)
        {
            coroutineParent.StartCoroutine(CheckTransaction(transactionId, product, token, payload, originalJson,
                signature, callback));
        }
        else
        {
            // Invalid is also stored when the server gave a bad status or an unreadable reply, so
            // a later call for the same id gets (true, false) from here and no new request is
            // made.
            callback(true, IsTransactionValid(transactionId));
        }
    }

    public bool IsTransactionValid(string transactionId)
    {
        // An id that was never seen, or is still None or Invalid, yields false.
        return transactionList.ContainsKey(transactionId) && transactionList[transactionId] == ValidationState.Valid;
    }

    /// <summary>
    /// The callback runs synchronously and always reports Success with Production.
    /// </summary>
    public void ValidateAppReceipt(Action<IOSIAPValidator.ValidationResult, IOSIAPValidator.ReceiptType> onCompleted)
    {
        //Android не может проверить сам
        onCompleted(IOSIAPValidator.ValidationResult.Success, IOSIAPValidator.ReceiptType.Production);
    }

    /// <summary>
    /// Runs one server check for a purchase and ends by calling onComplete: (false, false) on a
    /// non-200 status or unparsable reply, otherwise (true, verdict).
    /// </summary>
    private IEnumerator CheckTransaction(string transactionId, string product, string token, string payload,
        string originalJson, string signature, Action<bool, bool> onComplete)
    {
        Debug.LogFormat("CheckTransaction: {0} | {1} | {2} | {3}", transactionId, product, token, payload);
        // A fresh salt for each request is sent to the server and also goes into the local hash,
        // so a reply key only matches for this request's salt.
        var salt = GenerateSalt();
        var headers = new Dictionary<string, string>();
        headers.Add("Content-type", "application/json");

        Analytics.Instance.LogEventPurchaseInfo($"Validation request",
            $"Product:{product} token:{token} salt:{salt} originalJson:{originalJson}", true);
        
        // productId is filled with product here, so both members carry the same value.
        var www = new WWW(ValidationURL, PostData.GetBytes(bundleID, product, token, salt, originalJson, signature,
            product), headers);
        yield return www;

        var statusCode = www.GetStatusCode();
        if (statusCode != 200)
        {
            Analytics.Instance.LogEventPurchaseInfo($"Validation failed",
                $"Response code:{statusCode}", false);
            Debug.LogFormat("Invalid validation response status code:{0}", statusCode);
            transactionList[transactionId] = ValidationState.Invalid;

            //если сервер недоступен - пользователь имеет право получить товар
            onComplete(false, false);
            yield break;
        }

        ValidationData validationData;
        try
        {
            Analytics.Instance.LogEventPurchaseInfo($"Validation answer",
                $"Answer:{www.text}", false);
            // JsonUtility throws on malformed text, and the catch below turns that into an Invalid
            // verdict.
            validationData = JsonUtility.FromJson<ValidationData>(www.text);
        }
        catch (Exception e)
        {
            Analytics.Instance.LogEventPurchaseInfo($"Validation failed", $"Invalid json", false);
            Debug.Log(e);
            transactionList[transactionId] = ValidationState.Invalid;
            //если сервер недоступен - пользователь имеет право получить товар
            onComplete(false, false);
            yield break;
        }


        // For payload "p" and salt "s", baseString is "p|" + Part1 + "3" + Part3 + "|s", and its
        // hash from StringUtils.GetMD5 must equal the server's key exactly.
        var md5Key = $"{Part1}{Part2}{Part3}";
        var baseString = $"{payload}|{md5Key}|{salt}";
        var key = StringUtils.GetMD5(baseString);


        // With an ordinal comparison, the server key must match the hash character for character,
        // including letter case.
        if (validationData.ValidationKey.Equals(key, StringComparison.Ordinal))
        {
            Analytics.Instance.LogEventPurchaseInfo($"Validation successed", "", false);
            transactionList[transactionId] = ValidationState.Valid;
        }
        else
        {
            Analytics.Instance.LogEventPurchaseInfo($"Validation failed", $"Invalid key", false);
            transactionList[transactionId] = ValidationState.Invalid;
        }

        onComplete(true, IsTransactionValid(transactionId));
    }

    /// <summary>
    /// Each of the 32 random bytes is reduced modulo 62 to pick one character; for example, byte
    /// 200 gives 200 % 62 = 14, which is 'o'.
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
}
