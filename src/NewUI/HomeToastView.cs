/*
 * The home toast surface on its own UI document, alive while the home is mounted: a plain toast,
 * a toast with an action button, and a wave from another player. A toast hides itself after a few
 * seconds; a new one replaces it.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace NewUI
{
    public class HomeToastView : MonoBehaviour
    {
        const long ToastMs = 4000;

        public static HomeToastView Instance { get; private set; }

        UIDocument document;
        IVisualElementScheduledItem hide;

        void Awake()
        {
            Instance = this;
            document = gameObject.AddComponent<UIDocument>();
            document.sortingOrder = 50;
            document.rootVisualElement.pickingMode = PickingMode.Ignore;
        }

        void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }

        public void ShowToast(string text)
        {
            Show("toast", new Label(text));
        }

        public void ShowActionToast(string text, string actionLabel, Action onAction)
        {
            var button = new Button() { text = actionLabel };
            VisualElement toast = Show("toast action-toast", new Label(text), button);
            button.clicked += () => { toast.RemoveFromHierarchy(); onAction?.Invoke(); };
        }

        public void ShowWave(string senderName, int senderID)
        {
            Show("toast wave", new Label(T._("{0} waves at you!", senderName)));
        }

        VisualElement Show(string classes, params VisualElement[] content)
        {
            VisualElement root = document.rootVisualElement;
            root.Clear();
            hide?.Pause();
            var toast = new VisualElement();
            foreach (string c in classes.Split(' ')) toast.AddToClassList(c);
            foreach (VisualElement e in content) toast.Add(e);
            root.Add(toast);
            hide = root.schedule.Execute(() => toast.RemoveFromHierarchy()).StartingIn(ToastMs);
            return toast;
        }
    }
}
