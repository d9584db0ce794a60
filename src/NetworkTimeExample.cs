/*
 * Demo screen that counts frames into one label and, on a button press, fetches network time
 * through NTP and shows it or Failed.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;


public class NetworkTimeExample : MonoBehaviour
{
    [SerializeField]
    Button buttonGetTime;

    [SerializeField]
    TextV2 textTimer;

    [SerializeField]
    TextV2 textTime;

    int counter;

    void Awake()
    {
        buttonGetTime.onClick.AddListener(OnGetTimeButtonClicked);
    }

    void Update()
    {
        ++this.counter;
        this.textTimer.text = this.counter.ToString();
    }

    void OnGetTimeButtonClicked()
    {
        // The button is hidden while a request runs, and this guard rejects clicks that arrive
        // while it is inactive.
        if (!buttonGetTime.gameObject.activeInHierarchy)
        {
            Debug.LogWarning("Button is not active");
            return;
        }

        StartCoroutine(CoRequestTime());
    }

    IEnumerator CoRequestTime()
    {
        // Hidden before the request and shown again after it finishes, whether it succeeded or
        // not.
        buttonGetTime.gameObject.SetActive(false);
        textTime.text = string.Empty;
        yield return StartCoroutine(NTP.Instance.CoRequestDate(null));
        buttonGetTime.gameObject.SetActive(true);
        if (!NTP.Instance.IsSuccess)
        {
            textTime.text = string.Format("Failed");
        }
        else
        {
            DateTime date = NTP.Instance.Date;
            // Shows the time down to milliseconds, e.g. 14:05:09:123.
            textTime.text = string.Format("{0:HH:mm:ss:fff}", date);
        }
    }
}
