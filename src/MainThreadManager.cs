/*
 * Runs every action that other threads put in CallQueue, on Unity's main thread during Update. The
 * queue is drained fully each frame, and null actions are skipped.
 */
using UnityEngine;
using System;
using System.Collections.Concurrent;

public class MainThreadManager : MonoBehaviour
{
    public static MainThreadManager Instance;
    private ConcurrentQueue<Action> callQueue = new ConcurrentQueue<Action>();
    public ConcurrentQueue<Action> CallQueue { get { return callQueue; } }
    public MainThreadManager()
    {
        Instance = this;
    }

    public void Update()
    {
        if (callQueue.Count > 0)
        {
            while (callQueue.TryDequeue(out Action action))
            {
                action?.Invoke();
            }
        }
    }
}
