/*
 * The modal alert popup: a titled sheet with a text and an OK button over a scrim. It is the
 * game's IPopups, registered before the first scene loads; Closed fires when the player closes it
 * (button, scrim, or Escape as a desktop layer). Showing it again while open replaces the texts.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;
using NewUI;

public class GenericPopupView : UITKView<GenericPopupView>, IPopups
{
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void Register() => Services.Register<IPopups>(Instance);

    protected override float SortingOrder => 100f;

    public event Action Closed;

    public bool Live { get { return this != null; } }
    public bool IsOpen { get; private set; }

    public void Show(string title, string text)
    {
        VisualElement body = Sheet(title, "popup");
        body.Add(UITK.L("popup-text", text));
        body.Add(UITK.Btn("btn primary popup-ok", T._("OK"), Close));
        if (IsOpen) return;
        IsOpen = true;
        DesktopCancel.Open((int)SortingOrder, Close);
    }

    public void Show(string title, string message, bool blocking)
    {
        Show(title, message);
    }

    public override void Close()
    {
        base.Close();
        Dismissed();
    }

    // Going away while open closes it too, so its desktop layer and Closed listeners are not left
    // behind.
    void OnDestroy()
    {
        Dismissed();
    }

    void Dismissed()
    {
        if (!IsOpen) return;
        IsOpen = false;
        DesktopCancel.Close(Close);
        Closed?.Invoke();
    }
}
