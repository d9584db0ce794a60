/*
 * Supplies the work step for the retrying thread operation. DoWork returns the local clock's
 * current time as a successful result, so the base class's loop finishes after the first attempt.
 */
using System;
using System.Diagnostics;
using System.Net.Sockets;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class NTPOperation : ThreadOperationWithRetry<DateTime>
{
    string ntpServer;
    int ntpPort;
    System.Random random;
    UdpClient udpClient;

    public NTPOperation(string ntpServer, int ntpPort,
                          System.Random random, int maxRetries, TimeSpan firstRetryTimeout)
        : base(maxRetries, firstRetryTimeout)
    {
        this.ntpServer = ntpServer;
        this.ntpPort = ntpPort;
        this.random = random;
    }

    /// <summary>
    /// Runs on the pool thread and reads DateTime.Now, which is local time, whereas the
    /// device-clock path in NTP uses UtcNow.
    /// </summary>
    protected override OperationResult DoWork()
    {
        var time = DateTime.Now;
        Debug.LogFormat("NTP.ThreadFunc done, received date: {0} {1:HH:mm:ss:fff}", time.ToShortDateString(), time);
        return new OperationResult { IsSuccess = true, Result = time };
    }

    OperationResult Fail()
    {
        CloseUdpClient();
        return new OperationResult { IsSuccess = false };
    }

    void CloseUdpClient()
    {
        if (this.udpClient == null)
            return;

        try
        {
            this.udpClient.Close();
            this.udpClient = null;
        }
        catch (Exception e)
        {
            Debug.LogWarning("CloseUdpClient: " + e.ToString());
        }
    }
}
