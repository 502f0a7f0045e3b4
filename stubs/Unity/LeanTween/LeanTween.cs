/* Stand-in for LeanTween (global namespace): only delayed calls are used. delayedCall runs its
   callback in the first frame whose simulated (scaled) time reaches the delay; the player loop
   (EngineHost) runs them each frame after the coroutines. */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LTDescr
{
    internal double due;
    internal Action callback;
}

public static class LeanTween
{
    static readonly List<LTDescr> s_calls = new List<LTDescr>();

    public static void init(int maxSimultaneousTweens) { }

    public static LTDescr delayedCall(float delayTime, Action callback)
    {
        var d = new LTDescr { due = Time.time + delayTime, callback = callback };
        s_calls.Add(d);
        return d;
    }

    internal static void RunFrame()
    {
        foreach (var d in s_calls.ToArray())
        {
            if (Time.time < d.due - 1e-6) continue;
            s_calls.Remove(d);
            try { d.callback?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }

    internal static void Clear() => s_calls.Clear();
}
