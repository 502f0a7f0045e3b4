/*
 * Base of the plain UI Toolkit views that are MonoBehaviour singletons over the UIDocument of their
 * GameObject: Instance is the view the boot scene made, or a new object with its UIDocument made on
 * first use and awake at once, so its root is there. The root lets clicks through (the key and
 * click-away routing then takes the view for a screen layer, not a popup) except while Sheet shows
 * a titled sheet over a scrim; Close empties it.
 */
using UnityEngine;
using UnityEngine.UIElements;
using NewUI;

public abstract class UITKView<T> : MonoBehaviour where T : UITKView<T>
{
    static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                var go = new GameObject(typeof(T).Name);
                go.SetActive(false);
                go.AddComponent<UIDocument>();
                instance = go.AddComponent<T>();
                go.SetActive(true);
                instance.Root.pickingMode = PickingMode.Ignore;
            }
            return instance;
        }
    }

    /// <summary>Where the view's document sits among the open ones.</summary>
    protected virtual float SortingOrder => 20f;

    protected VisualElement Root => GetComponent<UIDocument>().rootVisualElement;

    protected virtual void Awake()
    {
        instance = (T)this;
        GetComponent<UIDocument>().sortingOrder = SortingOrder;
    }

    /// <summary>Shows a sheet titled title over a scrim that closes it; returns the sheet's body.</summary>
    protected VisualElement Sheet(string title, string classes)
    {
        Root.Clear();
        Root.pickingMode = PickingMode.Position;
        var scrim = UITK.E("scrim on");
        UITK.OnClick(scrim, Close);
        Root.Add(scrim);
        var sheet = UITK.E("sheet gp-sheet on " + classes);
        var head = UITK.E("sh-head");
        head.Add(UITK.L("h3", title));
        head.Add(UITK.CloseBtn(Close));
        sheet.Add(head);
        var body = UITK.E("sh-body");
        sheet.Add(body);
        Root.Add(sheet);
        UITK.SheetIn(sheet);
        return body;
    }

    public virtual void Close()
    {
        Root.Clear();
        Root.pickingMode = PickingMode.Ignore;
    }
}
