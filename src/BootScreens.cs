/*
 * The boot screens on their own UI document: the intro, shown for a moment before its callback
 * runs, and the two-factor prompt with a code field and two other choices. It also keeps the log
 * lines handed over for the bug report. Registered as IBootScreens before the first scene loads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class BootScreens : MonoBehaviour, IBootScreens
{
    const float IntroSeconds = 2f;
    const int MaxBugReportLines = 200;

    static BootScreens instance;

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void Register()
    {
        if (instance == null) instance = new GameObject("BootScreens").AddComponent<BootScreens>();
        Services.Register<IBootScreens>(instance);
    }

    readonly List<string> bugReportLog = new List<string>();
    public IReadOnlyList<string> BugReportLog { get { return bugReportLog; } }

    VisualElement root;

    void Awake()
    {
        DontDestroyOnLoad(gameObject);
        UIDocument document = gameObject.AddComponent<UIDocument>();
        document.sortingOrder = 90;
        root = document.rootVisualElement;
        Refresh();
    }

    // The document is shown only while it holds the intro or a prompt.
    void Refresh()
    {
        root.style.display = root.childCount > 0 ? DisplayStyle.Flex : DisplayStyle.None;
    }

    public void ShowIntro(Action onDone)
    {
        var intro = new VisualElement();
        intro.AddToClassList("boot-intro");
        intro.Add(new Label(T._("Loading...")));
        root.Add(intro);
        Refresh();
        StartCoroutine(Intro(intro, onDone));
    }

    IEnumerator Intro(VisualElement intro, Action onDone)
    {
        yield return new WaitForSecondsRealtime(IntroSeconds);
        intro.RemoveFromHierarchy();
        Refresh();
        onDone?.Invoke();
    }

    public void AddBugReportLog(string log)
    {
        bugReportLog.Add(log);
        if (bugReportLog.Count > MaxBugReportLines) bugReportLog.RemoveAt(0);
    }

    public void Show2FA(Action<string> onCode, Action onChoiceA, Action onChoiceB, bool modal)
    {
        var popup = new VisualElement();
        popup.AddToClassList("twofa");
        var field = new TextField();
        field.AddToClassList("twofa-code");
        Action<Action> close = then => { popup.RemoveFromHierarchy(); Refresh(); then(); };
        popup.Add(new Label(T._("Enter the code we sent you")));
        popup.Add(field);
        popup.Add(new Button(() => close(() => onCode(field.value))) { text = T._("Validate") });
        popup.Add(new Button(() => close(onChoiceA)) { text = T._("Not now") });
        popup.Add(new Button(() => close(onChoiceB)) { text = T._("Cancel") });
        root.Add(popup);
        Refresh();
    }
}
