/*
 * The modal alert popup: a title, a text and an OK button over a scrim, on its own UI document.
 * It is the game's IPopups, registered before the first scene loads; Closed fires when the player
 * closes it (button, scrim, or Escape as a desktop layer). Showing it again while open replaces the
 * texts.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

public class GenericPopupView : MonoBehaviour, IPopups
{
    static GenericPopupView instance;

    public static GenericPopupView Instance
    {
        get
        {
            if (instance == null) instance = new GameObject("GenericPopupView").AddComponent<GenericPopupView>();
            return instance;
        }
    }

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void Register() => Services.Register<IPopups>(Instance);

    public event Action Closed;

    UIDocument document;
    readonly VisualElement layer = new VisualElement();
    readonly Label title = new Label();
    readonly Label text = new Label();

    public bool Live { get { return this != null; } }
    public bool IsOpen { get; private set; }

    void Awake()
    {
        DontDestroyOnLoad(gameObject);
        document = gameObject.AddComponent<UIDocument>();
        document.sortingOrder = 100;
        var scrim = new VisualElement();
        scrim.AddToClassList("popup-scrim");
        scrim.RegisterCallback<ClickEvent>(_ => Close());
        var box = new VisualElement();
        box.AddToClassList("popup-box");
        title.AddToClassList("popup-title");
        text.AddToClassList("popup-text");
        var ok = new Button(Close) { text = T._("OK") };
        ok.AddToClassList("popup-ok");
        box.Add(title);
        box.Add(text);
        box.Add(ok);
        layer.Add(scrim);
        layer.Add(box);
        layer.style.flexGrow = 1;
    }

    // Going away while open closes it, so its desktop layer and Closed listeners are not left behind.
    void OnDestroy()
    {
        Close();
    }

    void Update()
    {
        VisualElement root = document.rootVisualElement;
        if (root == null) return;
        if (layer.parent == null) root.Add(layer);
        root.style.display = IsOpen ? DisplayStyle.Flex : DisplayStyle.None;
    }

    public void Show(string title, string text)
    {
        this.title.text = title;
        this.text.text = text;
        IsOpen = true;
        DesktopCancel.Open((int)document.sortingOrder, Close);
        Update();
    }

    public void Show(string title, string message, bool blocking)
    {
        Show(title, message);
    }

    public void Close()
    {
        if (!IsOpen) return;
        IsOpen = false;
        DesktopCancel.Close(Close);
        Update();
        Closed?.Invoke();
    }
}
