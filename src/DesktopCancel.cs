/*
 * The desktop layer service: the managed layers (popups) that are open, each with its sorting
 * order and how to cancel it, and whether a UI Toolkit text field has the focus. Escape cancels
 * the topmost layer. Registered as IDesktopCancel before the first scene loads.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class DesktopCancel : IDesktopCancel
{
    static readonly List<KeyValuePair<int, Action>> layers = new List<KeyValuePair<int, Action>>();

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void Register() => Services.Register<IDesktopCancel>(new DesktopCancel());

    public static void Open(int order, Action cancel)
    {
        Close(cancel);
        layers.Add(new KeyValuePair<int, Action>(order, cancel));
    }

    public static void Close(Action cancel)
    {
        layers.RemoveAll(l => l.Value == cancel);
    }

    public int TopMostOrder()
    {
        int top = int.MinValue;
        foreach (var layer in layers) top = Math.Max(top, layer.Key);
        return top;
    }

    public bool TryCancelTopMost()
    {
        if (layers.Count == 0) return false;
        int top = TopMostOrder();
        layers.FindLast(l => l.Key == top).Value();
        return true;
    }

    public bool IsEditingText
    {
        get
        {
            foreach (UIDocument doc in UnityEngine.Object.FindObjectsByType<UIDocument>(FindObjectsSortMode.None))
            {
                var focused = doc.rootVisualElement?.focusController?.focusedElement as VisualElement;
                if (focused != null && (focused is TextField || focused.GetFirstAncestorOfType<TextField>() != null)) return true;
            }
            return false;
        }
    }
}
