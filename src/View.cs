/*
 * Base of the game's screens: a MonoBehaviour beside the screen's UIDocument. When the screen
 * opens (its object is enabled) it tells the presence it mounted and runs PreInitialize as a
 * coroutine, then PostInitializeWithAnimationsDone. Open does what loading a screen's scene does:
 * it closes the open screen, hides the home page, creates the screen's object with its UIDocument
 * and sets the screen's serialized UIDocument and StyleSheet fields (the document, the theme sheet
 * Resources "UITK/Theme") as the scene file does; one-shot settings can be made on the returned
 * screen before its first frame.
 */
using System;
using System.Collections;
using System.Reflection;
using UnityEngine;
using UnityEngine.UIElements;

public abstract class View : MonoBehaviour
{
    const string ThemeSheet = "UITK/Theme";

    /// <summary>The screen open now; null once it is closed.</summary>
    public static View Current { get; private set; }

    protected virtual IEnumerator PreInitialize() { yield break; }

    protected virtual IEnumerator PostInitializeWithAnimationsDone() { yield break; }

    void OnEnable()
    {
        Current = this;
        DiscordPresenceService.OnScreenMounted(GetType().Name);
        StartCoroutine(Initialize());
    }

    IEnumerator Initialize()
    {
        yield return PreInitialize();
        yield return PostInitializeWithAnimationsDone();
    }

    public static T Open<T>() where T : View
    {
        if (Current != null) Destroy(Current.gameObject);
        HomeScene.Instance.HomeView.gameObject.SetActive(false);
        var go = new GameObject(typeof(T).Name);
        UIDocument document = go.AddComponent<UIDocument>();
        T screen = go.AddComponent<T>();
        for (Type t = typeof(T); t != typeof(View); t = t.BaseType)
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
                if (f.FieldType == typeof(UIDocument)) f.SetValue(screen, document);
                else if (f.FieldType == typeof(StyleSheet)) f.SetValue(screen, Resources.Load<StyleSheet>(ThemeSheet));
            }
        return screen;
    }
}
