/*
 * Wraps the MRGS SDK singleton. Once the config and date loader reports a load, it hooks the
 * game's resume, pause and quit events and initialises the service with development or production
 * identifiers. It then registers the current sync user if MRGS does not list it yet, and
 * authorises that user. Lifecycle events are forwarded as the service's start and stop calls
 * unless the game is marked modified, and purchases are passed on as JSON built from small product
 * and transaction classes.
 */
using MRGS;
using UnityEngine;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

public class MRGSManager
{
    #region Singleton stuff

    private static MRGSManager instance = new MRGSManager();

    public static MRGSManager Instance
    {
        get
        {
            return instance;
        }
    }

    #endregion

    public void Init()
    {
        // Setup waits until the config and date loader fires Loaded.
        ConfigAndDateLoader.Instance.Loaded += OnConfigLoaded;
    }

    private bool isConfigLoaded;

    private ServerDataDelegate serverDataDelegate = new ServerDataDelegate();

    void OnConfigLoaded()
    {
        // Loaded may fire more than once; only the first call subscribes to game events and
        // initialises the service, so handlers are not attached twice.
        if (isConfigLoaded)
        {
            return;
        }

        isConfigLoaded = true;

        Game.Instance.ApplicationResumed += OnApplicationResumed;
        Game.Instance.ApplicationPaused += OnApplicationPaused;
        Game.Instance.ApplicationQuitting += OnApplicationQuitting;

        Debug.Log("MRGSManager Game.Instance events");

        // Game.IsDevelopment picks the development or production identifier pair.
        if (Game.IsDevelopment)
        {
            MRGService.getInstance().init(serverDataDelegate, "MRGS_DEV_APP_ID", "MRGS_DEV_APP_SECRET");
        }
        else
        {
            MRGService.getInstance().init(serverDataDelegate, "MRGS_APP_ID", "MRGS_APP_SECRET");
        }

        Debug.Log("MRGSManager MRGService init");

        string userId = SyncManager.Instance.UserId;

        List<MRGSUsers.MRGSUser> allUsers = MRGSUsers.getInstance().getAllUsers();

        bool isRegistered = false;

        // Looks for the SyncManager id among the stored users; with no match the user is
        // registered before authorisation.
        foreach (var user in allUsers)
        {
            if (user.UserId.Equals(userId))
            {
                isRegistered = true;
            }
        }

        if (!isRegistered)
        {
            MRGSUsers.getInstance().registerUserWithId(userId);
            Debug.Log("MRGSManager register user: " + userId);
        }

        bool result = MRGSUsers.getInstance().authorizeUserWithId(userId);

        // A failed authorisation is only logged.
        if (!result)
        {
            Debug.LogWarning("MRGS failed authorize user with id: " + userId);
        }
    }

    /// <summary>
    /// Server data from the service is accepted and ignored.
    /// </summary>
    class ServerDataDelegate : IMRGSServerDataDelegate
    {
        public void loadServerDataDidFinished(string jsonString)
        {
        }
    }

    void OnApplicationResumed()
    {
        // Start and stop calls are skipped entirely while Game.IsModified is true.
        if (!Game.IsModified)
        {
            MRGService.getInstance().onStart();
        }
    }

    void OnApplicationPaused()
    {
        if (!Game.IsModified)
        {
            MRGService.getInstance().onStop();
        }
    }

    void OnApplicationQuitting()
    {
        if (!Game.IsModified)
        {
            MRGService.getInstance().onStop();
        }
    }

    /// <summary>
    /// Builds product and transaction objects from plain values, serialises them and forwards them
    /// through the JSON overload below.
    /// </summary>
    public void SendPaymentInfo(string productID, string transactionID, string receipt, string localizedTitle, string localizedDescription, double localizedPrice, string isoCurrencyCode)
    {
        IOSSKProduct product = new IOSSKProduct
        {
            localizedDescription = localizedDescription,
            price = localizedPrice,
            localizedTitle = localizedTitle,
            priceLocale = isoCurrencyCode,
            productIdentifier = productID,
        };

        // The receipt fills both payment requestData and transactionReceipt, quantity is fixed at
        // 1, and transactionDate is the current UTC time in seconds since the Unix epoch, with a
        // fractional part.
        IOSSKTransaction transaction = new IOSSKTransaction
        {
            payment = new IOSSKTransactionPayment
            {
                productIdentifier = productID,
                requestData = receipt,
                quantity = 1,
                applicationUsername = string.Empty
            },
            transactionIdentifier = transactionID,
            transactionDate = (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds,
            transactionReceipt = receipt
        };

        // Newtonsoft writes each public field under its own name, so the field names below are the
        // JSON keys.
        string jsonProduct = JsonConvert.SerializeObject(product);
        string jsonTransaction = JsonConvert.SerializeObject(transaction);

        SendPaymentInfo(jsonProduct, jsonTransaction);
    }

    public void SendPaymentInfo(string jsonSKProduct, string jsonSKPaymentTransaction)
    {
        MRGSBank.getInstance().sendPaymentInfo(jsonSKProduct, jsonSKPaymentTransaction);
    }

    /// <summary>
    /// Field names here are the JSON keys of the payment payload, so renaming one changes what is
    /// sent.
    /// </summary>
    [Serializable]
    class IOSSKProduct
    {
        public string localizedDescription;
        public double price;
        public string localizedTitle;
        public string priceLocale;
        public string productIdentifier;
    }

    [Serializable]
    class IOSSKTransaction
    {
        public IOSSKTransactionPayment payment;
        public string transactionIdentifier;
        public double transactionDate;
        public string transactionReceipt;
    }

    [Serializable]
    class IOSSKTransactionPayment
    {
        public string productIdentifier;
        public string requestData;
        public int quantity;
        public string applicationUsername;
    }
}
