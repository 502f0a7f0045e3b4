/*
 * Runs coroutines on a hidden persistent runner object, so they do not depend on the caller's
 * life. SecureStart stops the coroutine held in the handle, if any, before starting the new one.
 */
using System;
using System.Collections;
using UnityEngine;

public static class Coroutines
{
    class Runner : MonoBehaviour
    {
    }

    static Runner runner;

    static Runner Host
    {
        get
        {
            if (runner == null)
            {
                GameObject go = new GameObject("Coroutines");
                UnityEngine.Object.DontDestroyOnLoad(go);
                runner = go.AddComponent<Runner>();
            }
            return runner;
        }
    }

    public static bool FreeStart(IEnumerator routine)
    {
        try
        {
            return Host.StartCoroutine(routine) != null;
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            return false;
        }
    }

    public static void SecureStart(IEnumerator routine, ref Coroutine handle)
    {
        if (handle != null) Host.StopCoroutine(handle);
        handle = Host.StartCoroutine(routine);
    }
}
