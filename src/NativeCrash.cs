/*
 * Singleton that logs, then asks its Android native backend to crash; does nothing when no backend
 * exists.
 */
using UnityEngine;

public class NativeCrash
{
    private static NativeCrash instance = new NativeCrash();

    private INativeCrash native;

    private NativeCrash()
    {
        native = new NativeCrashAndroid();
    }

    public static NativeCrash Instance
    {
        get { return instance; }
    }

    public void Crash()
    {
        Debug.Log("NativeCrash.Crash");
        if (native == null)
        {
            return;
        }

        native.Crash();
    }
}
