/*
 * Derives whole-number pixel zoom factors for the battle camera, the HUD and the splash from the
 * Unity screen size and the iOS point size. It also maps touch positions into battle coordinates,
 * where height above a battle line becomes depth.
 */
using System;
using Plugins;
using UnityEngine;

public static class ScreenUtils
{
  public static int GetZoomForBattleCamera()
  {
    int width = Screen.width;
    int height = Screen.height;

    int minWidth = 766;
    int minHeight = 410;

    // (n - 1) / min + 1 is n / min rounded up, so 1920 by 1080 gives 3 and 3, and zoom 3 keeps the
    // view within 766 by 410.
    int zoomWidth = (width - 1) / minWidth + 1;
    int zoomHeight = (height - 1) / minHeight + 1;

    int zoom = Math.Max(zoomWidth, zoomHeight);
    return zoom;
  }

  public const int MinHUDHeight = 320;

  public static int GetZoomForHUD()
  {
    int height = Screen.height;
    // Heights from 600 to 639 use 300, so they get zoom 2 instead of 1. A height of 1080 gives
    // 1080 / 320 = 3, and any height below the minimum gets 1.
    int realMinHUDHeight = height >= 600 && height < 640 ? 300 : MinHUDHeight;
    int result = height >= realMinHUDHeight ? height / realMinHUDHeight : 1;
    return result;
  }

  public enum Edge
  {
    Left,
    Top,
    Right,
    Bottom,
  }

  public static int GetSafeAreaInsetForHUD(Edge edge)
  {
    int insetPoints = Game.Instance.IOSMyAppController.GetSafeAreaInset(edge);
    int screenSizeWidth = IOSUIScreen.GetWidth();
    int screenSizeHeight = IOSUIScreen.GetHeight();
    int screenSizeMax = Math.Max(screenSizeWidth, screenSizeHeight);
    int unityScreenSizeMax = Math.Max(UnityEngine.Screen.width, UnityEngine.Screen.height);
    // This is the integer ratio of pixels to points. With 2436 pixels over 812 points it is 3, so
    // a 44 point inset becomes 132 pixels, which is 44 HUD units at HUD zoom 3.
    int pointToUnityZoom = (int) (unityScreenSizeMax / screenSizeMax);
    int insetPixels = (int) ((insetPoints * pointToUnityZoom) / GetZoomForHUD());
    return insetPixels;
  }

  public static int GetZoomForSplash()
  {
    int screenSizeWidth = IOSUIScreen.GetWidth();
    int screenSizeHeight = IOSUIScreen.GetHeight();
    int screenSizeMax = Math.Max(screenSizeWidth, screenSizeHeight);
    int unityScreenSizeMax = Math.Max(Screen.width, Screen.height);
    int pointToUnityZoom = (int) (unityScreenSizeMax / screenSizeMax);
    // A long side under 736 points gets half the zoom, so 667 points at 1334 pixels gives 2 * 2 =
    // 4.
    var smallScreen = screenSizeMax < 736;
    var result = smallScreen ? (2 * pointToUnityZoom) : (4 * pointToUnityZoom);
    IOSLogger.Log("GetZoomForSplash returns " + result);
    return result;
  }

  public static int GetHUDHeight()
  {
    return UnityEngine.Screen.height / GetZoomForHUD();
  }

  public static int GetHUDWidth()
  {
    return UnityEngine.Screen.width / GetZoomForHUD();
  }

  static float? distanceToFinger = null;

  static float GetFingerDistance()
  {
    // Computed once and cached: 80 scaled by DPI / 326 and divided by the battle zoom, so 326 DPI
    // at zoom 3 gives about 26.7.
    if (!distanceToFinger.HasValue)
    {
      float dst = 80f;
      dst *= DpiManager.DPI / 326f;
      float battleZoom = GetZoomForBattleCamera();
      dst /= battleZoom;
      Debug.LogFormat("dpi:{0} battleZoom:{1} distanceToFinger:{2}", DpiManager.DPI, battleZoom, dst);
      distanceToFinger = dst;
    }
    return distanceToFinger.Value;
  }

  public static void TouchPointToBattlePoint(Camera camera, Vector3 touchPoint, bool correctForFinger, out Vector3 clampedBattlePoint, out Vector3 nonclampedBattlePoint, float itemMinDistX, float itemMaxDistX, float battleY)
  {
    float yByFinger = correctForFinger ? GetFingerDistance() : 0.0f;
    Vector3 point2D = camera.ScreenToWorldPoint(touchPoint);
    point2D += new Vector3(0.0f, yByFinger, 0.0f);

    var positionOnPlane = point2D - new Vector3(0.0f, battleY, 0.0f);
    // Height above battleY becomes depth at 2 per unit, so a world y of battleY + 10 gives z = 20,
    // which the clamped result limits to 0 through 92.
    var scale = positionOnPlane.y / 0.5f;

    point2D.y = battleY;
    point2D.z = scale;
    nonclampedBattlePoint = point2D;

    clampedBattlePoint = point2D;
    clampedBattlePoint.x = Mathf.Clamp(clampedBattlePoint.x, itemMinDistX, itemMaxDistX);
    clampedBattlePoint.z = Mathf.Clamp(clampedBattlePoint.z, 0.0f, 92f);
  }

  public static void ScreenToBattlePointForBillManualShoot(Camera camera, Vector3 touchPoint, out Vector3 battlePoint)
  {
    Vector3 point2D = camera.ScreenToWorldPoint(touchPoint);
    // Uses the same mapping with a fixed downward shift of 30 and the battle line at 0, so a world
    // y of 40 becomes 10 and z = 20.
    point2D += new Vector3(0.0f, -30, 0.0f);

    var scale = point2D.y / 0.5f;

    point2D.y = 0f;
    battlePoint = point2D;
    battlePoint.z = Mathf.Clamp(scale, 0.0f, 92f);
  }
}
