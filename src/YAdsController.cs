/*
 * Bridges Unity game code to an Android activity for ads, toasts, exit and banners, using static
 * members so any script can call them without a reference. Init caches the current activity, which
 * ShowInsert and ShowFullVideo need, while the banner, exit and reward-video calls look the
 * activity up on each call. Start schedules GetOpen, which replaces the default rates and reward
 * interval with an int array read from the activity. Update then triggers a reward video whenever
 * the interval elapses, and ShowVideo stores the callback that AndroidSdkResult later invokes.
 */
using System;
using UnityEngine;

public class YAdsController : MonoBehaviour
{
    /// <summary>
    /// Set by ShowVideo on every call, and invoked only from AndroidSdkResult.
    /// </summary>
    public static Action OnRewardSuccess;
    public static int gold_value = 0;
    /// <summary>
    /// Seconds between automatic reward videos in Update; the default is 300, and GetOpen replaces
    /// it with the configured minutes times 60.
    /// </summary>
    public static float rewardVideDate = 30 * 10;
    public static float currentRewardVideDate = 0;

    /// <summary>
    /// Percent thresholds per ad type, compared with &lt;= against a roll of 0 to 99, so 100 always
    /// shows and 30 shows on 31 of 100 rolls.
    /// </summary>
    public static float insertVideRate1 = 100;
    public static float insertVideRate2 = 30;
    public static float insertVideRate3 = 50;

    public static float fullVideRate1 = 100;
    public static float fullVideRate2 = 100;

    /// <summary>
    /// Cached by Init; ShowInsert and ShowFullVideo call through it, so Init must run before them.
    /// </summary>
    private static AndroidJavaObject androidJavaObject;
    public static float insertVideRate4 = 100;

    void Start()
    {
        Debug.LogError("yyy YAdsController  " + this.gameObject.name);
        if (GameObject.Find("AndroidCallUnity"))
        {
            DontDestroyOnLoad(transform.gameObject);
        }


        // Invoked by method name after 5 seconds, so renaming GetOpen silently stops the
        // configuration load.
        Invoke("GetOpen", 5);
        // Starts the interval timer, so the first automatic video comes one full interval after
        // Start.
        currentRewardVideDate = Time.time;
    }

    /// <summary>
    /// 弹窗
    /// </summary>
    /// <param name="message"></param>
    public static void ShowToast(String message)
    {
        AndroidJavaObject jo = new AndroidJavaObject("com.yy.yy.UnityActivity");
        jo.Call("ShowToast", message);
        Debug.LogError("YAdsController ShowToast " + message);
    }
    /// <summary>
    /// 退出
    /// </summary>
    public static void Exit()
    {
        Debug.LogError("YAdsController Exit ");
        AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
        jo.Call("logout");
    }

    /// <param name="type">插屏id</param>
    /// <param name="desc">描述</param>
    public static void ShowInsert(int type, string desc)
    {

        // Range with int arguments excludes 100, giving 0 to 99; types outside 1 to 4 match no
        // branch and show nothing.
        int active = UnityEngine.Random.Range(0, 100);
        Debug.LogError("YAdsController  插屏广告" + type + "    " + desc + "     " + active);
        if (type == 1 && active <= insertVideRate1)
        {
            androidJavaObject.Call("showInteractionAD", type, desc);
            return;
        }
        if (type == 2 && active <= insertVideRate2)
        {
            androidJavaObject.Call("showInteractionAD", type, desc);
            return;
        }
        if (type == 3 && active <= insertVideRate3)
        {
            androidJavaObject.Call("showInteractionAD", type, desc);
            return;
        }
        if (type == 4 && active <= insertVideRate4)
        {
            androidJavaObject.Call("showInteractionAD", type, desc);
            return;
        }
    }

    /// <summary>
    /// 关闭
    /// </summary>
    public static void CloseBanner()
    {
        Debug.LogError("YAdsController CloseBanner");
        AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
        jo.Call("closeBannerAD");
    }


    void GetOpen()
    {

        try
        {
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
            // Expected order: gold, interval in minutes, insert rates for types 1 to 4, then
            // full-screen rates for types 1 and 2.
            int[] intentData = jo.Call<int[]>("GetCustomText");
            Debug.Log("后台配置数据=" + intentData);
            gold_value = intentData[0];

            // For example, a value of 5 becomes 300 seconds.
            rewardVideDate = intentData[1] * 60f;

            //插屏视频点击概率
            insertVideRate1 = intentData[2];
            insertVideRate2 = intentData[3];
            insertVideRate3 = intentData[4];
            insertVideRate4 = intentData[5];


            //全屏视频点击概率
            fullVideRate1 = intentData[6];
            fullVideRate2 = intentData[7];
        }
        catch (Exception e)
        {
            // On a short or missing array, fields assigned before the failing index keep their new
            // values and the rest keep their defaults.
            Debug.Log("后台配置数据解析错误=" + e.Message);
        }
    }


    /// <summary>
    /// 金币不足回调
    /// </summary>
    /// <param name="msg"></param>
    public void AndroidSdkResult(string msg)
    {
        Debug.LogError("返回=" + msg);
        // Only a message containing this exact text triggers the reward callback; any other
        // message is just logged.
        if (msg.Contains("金币不足的时候 弹出从商店获得金币 下面的获得按钮  1000金币"))
        {
            if (OnRewardSuccess != null)
            {
                OnRewardSuccess();
            }
        }
    }

    /// <summary>
    /// 5分钟弹激励视频
    /// </summary>
    public void Update()
    {
        if (Time.time - currentRewardVideDate > rewardVideDate)
        {
            // Reset before showing, so the timer restarts even if the Android call fails.
            currentRewardVideDate = Time.time;
            // No action is passed, so this replaces any callback a caller stored in
            // OnRewardSuccess with null.
            ShowVideo(1, "5分钟弹激励视频");
        }
    }
    public static void ShowFullVideo(int type, string desc)
    {
        try
        {
            int active = UnityEngine.Random.Range(0, 100);
            Debug.LogError("YAdsController  全屏广告" + type + "    " + desc + "     " + active);

            // Both types call the same Android method and differ only in which rate gates them;
            // other types do nothing.
            if (type == 1)
            {

                if (active <= fullVideRate1)
                {

                    Debug.Log("=========showFullRewardVideo1=====================");
                    androidJavaObject.Call("showFullRewardVideo");
                }


            }
            else if (type == 2)
            {
                if (active <= fullVideRate2)
                {

                    Debug.Log("=========showFullRewardVideo2=====================");
                    androidJavaObject.Call("showFullRewardVideo");
                }

            }
        }
        catch (Exception)
        {
            Debug.Log(desc + "已经展示");
        }

    }

    public static void ShowBanner(string pos)
    {
        Debug.Log("YAdsController ShowBanner");
        AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
        jo.Call("showBannerAD", pos);
    }

    public static void ShowVideo(int type, string desc, Action action = null)
    {
        Debug.LogError("YAdsController ShowVideo" + type);
        // Stored before the Android call, so a later ShowVideo overwrites a callback that is still
        // pending.
        OnRewardSuccess = action;
        try
        {
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
            jo.Call("showRewardVideo", type, desc);
        }
        catch (Exception)
        {
            Debug.Log(desc + "已经展示");
        }

    }
    public void Init()
    {
        // The object is kept across scene loads only when an object named AndroidCallUnity exists
        // in the scene.
        if (GameObject.Find("AndroidCallUnity"))
        {
            DontDestroyOnLoad(transform.gameObject);
        }


        Debug.Log("YAdsController.Init:::::::::::::");
        AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        androidJavaObject = jc.GetStatic<AndroidJavaObject>("currentActivity");
    }


}
