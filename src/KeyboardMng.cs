/*
 * Routes key presses to registered handlers, and gives Escape a layered close sequence. Update
 * polls only the keys that have handlers, plus Escape. ExecuteHighestPriorityAction then tries, in
 * order: blurring a focused text box, cancelling the shell's top layer, and the highest-priority
 * registered handler. When Escape has no handler it drops to EscapeFallback, which works through
 * the desktop layer service, then the top open UI Toolkit document's scrim, then the screen-level
 * back action. RegisterAction and UnregisterAction mark the watched-key list dirty, so it is
 * rebuilt on the next key press. A short-lived UIDocument cache is shared by every lookup.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UIElements;

public class KeyboardMng: MonoBehaviour
{
    public static KeyboardMng Instance;


    /// <summary>
    /// Handlers per key. A list can be left empty after unregistering, and the rest of the class
    /// treats an empty list like a missing key.
    /// </summary>
    private Dictionary<KeyCode, List<KeyboardActionClass>> registeredActions = new Dictionary<KeyCode, List<KeyboardActionClass>>();

    // Keys polled per frame instead of walking the whole KeyCode enum.
    // Escape is always watched so a cancel can still close popups while typing in a field.
    private readonly List<KeyCode> watchedKeys = new List<KeyCode>();
    /// <summary>
    /// Starts true so the first key press builds the list.
    /// </summary>
    private bool watchedKeysDirty = true;

    // Shared FindObjectsByType cache, kept for a short window so an Esc burst shares one scan.
    private UIDocument[] cachedDocs;
    private float cachedDocsTime = -1f;
    private const float DocsCacheTTL = 0.5f;

    public KeyboardMng()
    {
        Instance = this;
    }

    /// <summary>
    /// Escape is added first and skipped in the loop, so it appears exactly once even when it has
    /// handlers. Keys whose lists are empty are left out.
    /// </summary>
    void RebuildWatchedKeys()
    {
        watchedKeys.Clear();
        watchedKeys.Add(KeyCode.Escape);
        foreach (KeyValuePair<KeyCode, List<KeyboardActionClass>> entry in registeredActions)
        {
            if (entry.Key != KeyCode.Escape && entry.Value != null && entry.Value.Count > 0)
                watchedKeys.Add(entry.Key);
        }
        watchedKeysDirty = false;
    }

    protected void Update()
    {
        // Fast path: no key event this frame → skip the whole loop.
        if (!Input.anyKeyDown)
            return;

        if (watchedKeysDirty)
            RebuildWatchedKeys();

        // Every watched key pressed this frame is handled, so two keys going down in the same
        // frame both fire.
        for (int i = 0; i < watchedKeys.Count; i++)
        {
            KeyCode key = watchedKeys[i];
            if (Input.GetKeyDown(key))
            {
                ExecuteHighestPriorityAction(key);

                // Clear the EventSystem selection on Escape so stale focus doesn't block hover tooltips
                if (key == KeyCode.Escape && EventSystem.current != null)
                    EventSystem.current.SetSelectedGameObject(null);
            }
        }
    }

    private void ExecuteHighestPriorityAction(KeyCode key)
    {
        // Outside touch mode, with a stacked layer up, Esc first blurs a focused text box;
        // otherwise it cancels the top layer before any per-page handling.
        if (key == KeyCode.Escape && !Views.Shell.IsTouch && Views.Shell.HasStackedLayer && BlurFocusedTextField())
            return;
        if (key == KeyCode.Escape && Views.Shell.TryCancelTopLayer())
            return;

        // No game-action Esc handler → last-resort fallback so the modal can't be unclosable.
        if (!registeredActions.ContainsKey(key))
        {
            if (key == KeyCode.Escape)
                EscapeFallback();
            return;
        }

        if (registeredActions[key].Count < 1)
        {
            if (key == KeyCode.Escape)
                EscapeFallback();
            return;
        }

        // OrderByDescending is a stable sort, so among equal priorities the earliest registered
        // handler wins: priorities 1, 5, 5 pick the first 5.
        KeyboardActionClass highestPriorityAction = registeredActions[key].OrderByDescending(kA => kA.Priority).First();

        // While a legacy or UI Toolkit text field has focus, the press is swallowed unless the
        // chosen handler opts in. Lower-priority handlers are not tried in its place.
        if (IsWritingInInputField() && !highestPriorityAction.IgnoreInputFields)
            return;

        if (highestPriorityAction != null && highestPriorityAction.Actions != null)
            highestPriorityAction.Actions.Invoke();
    }

    // Last-resort Escape when no game-action handler is registered — guarantees a visible
    // modal never stays unclosable by Escape.
    private void EscapeFallback()
    {
        // A focused text box keeps Esc to itself — blur first; the next Esc closes as usual.
        if (BlurFocusedTextField())
            return;
        // A managed layer at or above the top open document owns Esc.
        int top = Services.Get<IDesktopCancel>().TopMostOrder();
        // int.MinValue means the service has no managed layer open. A layer at order 10 over a
        // document at 5 is cancelled here. A layer at 3 under a document at 5 is left, and the
        // scrim path below handles the document. If TryCancelTopMost returns false, the scrim path
        // still runs.
        if (top != int.MinValue)
        {
            UIDocument docTop = TopOpenPopupDoc();
            if (docTop == null || top >= docTop.sortingOrder)
                if (Services.Get<IDesktopCancel>().TryCancelTopMost())
                    return;
        }
        if (TryCloseTopScrimPopup())
            return;
        // An open popup with no scrim takes the key here instead of letting it reach the
        // screen-level actions.
        if (AnyModalOpen())
            return;
        // Nothing modal: on Home → back to Home; in a fight or the Rift → the settings overlay.
        if (HomeScreen.Instance != null)
            HomeScreen.Instance.OnHome();
        else if (BattleMng.Presentation.SceneOpen || Views.Shell.RiftLive)
        {
            if (Views.Shell.SettingsLive)
                Views.Shell.ShowSettings();
        }
    }

    public UIDocument[] Documents
    {
        get { return Docs(); }
    }

    private UIDocument[] Docs()
    {
        // Unscaled time keeps the window working during pause. Scanned at 10.0 s, a call at 10.4 s
        // reuses the array and one at 10.6 s rescans. Documents destroyed inside the window stay
        // in the array, so callers skip null entries.
        if (cachedDocs == null || Time.unscaledTime - cachedDocsTime > DocsCacheTTL)
        {
            cachedDocs = FindObjectsByType<UIDocument>(FindObjectsSortMode.None);
            cachedDocsTime = Time.unscaledTime;
        }
        return cachedDocs;
    }

    // Highest-sortingOrder open UI Toolkit popup — what Esc / click-away should target.
    private UIDocument TopOpenPopupDoc()
    {
        UIDocument best = null;
        foreach (var d in Docs())
        {
            if (d == null || !d.isActiveAndEnabled || d.rootVisualElement == null)
                continue;
            // A root that ignores picking or is not displayed counts as closed. Among the rest a
            // strictly higher sortingOrder wins, so on a tie the first one found is kept.
            if (d.rootVisualElement.pickingMode != PickingMode.Position ||
                d.rootVisualElement.resolvedStyle.display == DisplayStyle.None)
                continue;
            if (best == null || d.sortingOrder > best.sortingOrder)
                best = d;
        }
        return best;
    }

    public bool AnyModalOpen()
    {
        return TopOpenPopupDoc() != null;
    }

    // Close the top open popup by clicking its visible scrim (`*-scrim` / `*_scrim`).
    private bool TryCloseTopScrimPopup()
    {
        UIDocument doc = TopOpenPopupDoc();
        if (doc == null)
            return false;
        VisualElement root = doc.rootVisualElement;
        VisualElement scrim = LastVisible(root, "scrim");
        if (scrim != null)
        {
            // ClickEvent is pooled, and the using block returns it to the pool after dispatch.
            using (ClickEvent evt = ClickEvent.GetPooled())
            {
                evt.target = scrim;
                scrim.SendEvent(evt);
            }
            // Reports success once the event is sent, whether or not the popup's handler actually
            // closes it.
            return true;
        }
        // Elements marked ic-scrim are tried only when no other visible scrim exists, and they
        // receive a pointer-down instead of a click.
        VisualElement icScrim = LastVisible(root, "ic-scrim");
        if (icScrim != null)
        {
            using (PointerDownEvent evt = PointerDownEvent.GetPooled())
            {
                evt.target = icScrim;
                icScrim.SendEvent(evt);
            }
            return true;
        }
        return false;
    }

    private static VisualElement LastVisible(VisualElement root, string suffix)
    {
        VisualElement found = null;
        CollectVisibleScrims(root, suffix, ref found);
        return found;
    }

    private static void CollectVisibleScrims(VisualElement ve, string suffix, ref VisualElement found)
    {
        for (int i = 0; i < ve.childCount; i++)
        {
            VisualElement child = ve[i];
            // A hidden element is skipped together with its whole subtree, because the recursion
            // below is never reached. Opacity at or under 0.01 counts as hidden.
            if (child.resolvedStyle.display == DisplayStyle.None ||
                child.resolvedStyle.visibility == Visibility.Hidden ||
                child.resolvedStyle.opacity <= 0.01f)
                continue;
            bool isScrim = false;
            bool isComponentScrim = false;
            foreach (string cls in child.GetClasses())
            {
                if (cls.Equals("ic-scrim")) isScrim = true;
                if (cls.EndsWith(suffix)) isComponentScrim = true;
            }
            // With suffix "scrim", elements that also carry ic-scrim are excluded, which keeps the
            // two passes apart: "shop-scrim" matches the first pass, and "ic-scrim" matches only
            // the second.
            if (isComponentScrim && (!isScrim || !suffix.Equals("scrim")))
                found = child; // later siblings paint on top: keep the last match
            // Depth-first in document order, so a nested match after its parent replaces the
            // parent.
            CollectVisibleScrims(child, suffix, ref found);
        }
    }

    public void RegisterAction(KeyboardActionClass keyboardAction)
    {
        // Lists are created on first use. Registering the same object twice keeps one entry.
        if (!registeredActions.ContainsKey(keyboardAction.Key))
        {
            registeredActions.Add(keyboardAction.Key, new List<KeyboardActionClass>());
        }
        if(!registeredActions[keyboardAction.Key].Contains(keyboardAction))
        {
            registeredActions[keyboardAction.Key].Add(keyboardAction);
            watchedKeysDirty = true;
        }
    }

    public void UnregisterAction(KeyboardActionClass keyboardAction)
    {
        if (!registeredActions.ContainsKey(keyboardAction.Key))
        {
            return;
        }
        // The key's list stays in the dictionary even when emptied.
        if (registeredActions[keyboardAction.Key].Contains(keyboardAction))
        {
            registeredActions[keyboardAction.Key].Remove(keyboardAction);
            watchedKeysDirty = true;
        }
    }

    // Same path as the physical Escape key.
    public void TriggerEscape()
    {
        ExecuteHighestPriorityAction(KeyCode.Escape);
    }

    // True whenever any input field holds text focus, UI Toolkit or legacy.
    public bool IsTypingInAnyField()
    {
        return IsWritingInInputField();
    }

    // True when the focused field is a legacy Unity InputField/TMP_InputField.
    public bool IsTypingInLegacyField()
    {
        if (EventSystem.current == null || EventSystem.current.currentSelectedGameObject == null)
            return false;
        return EventSystem.current.currentSelectedGameObject.GetComponent<TMPro.TMP_InputField>() != null
            || EventSystem.current.currentSelectedGameObject.GetComponent<UnityEngine.UI.InputField>() != null;
    }

    private bool IsWritingInInputField()
    {
        // The desktop service's own editing flag is checked first, before the legacy EventSystem
        // selection.
        if (Services.Get<IDesktopCancel>().IsEditingText)
            return true;
        if (EventSystem.current == null || EventSystem.current.currentSelectedGameObject == null)
        {
            return false;
        }
        if (EventSystem.current.currentSelectedGameObject.GetComponent<TMP_InputField>() != null)
        {
            return true;
        }
        if (EventSystem.current.currentSelectedGameObject.GetComponent<InputField>() != null)
        {
            return true;
        }
        return false;
    }

    private VisualElement FocusedTextField()
    {
        foreach (var doc in Docs())
        {
            if (doc == null || doc.rootVisualElement == null)
                continue;
            FocusController fc = doc.rootVisualElement.focusController;
            if (fc == null)
                continue;
            VisualElement focused = fc.focusedElement as VisualElement;
            if (focused == null)
                continue;
            // Focus on an inner element of a TextField still counts, through the ancestor check.
            // The first document with such focus wins.
            if (focused is TextField || focused.GetFirstAncestorOfType<TextField>() != null)
                return focused;
        }
        return null;
    }

    // Blur a focused text box before any fallback closes the window. False when no box has focus.
    private bool BlurFocusedTextField()
    {
        VisualElement field = FocusedTextField();
        if (field == null)
            return false;
        field.Blur();
        return true;
    }

    public int GetHighestEscapePriority()
    {
        // Returns 99 when no Escape handler is registered; otherwise returns the largest
        // registered Escape priority.
        if (!registeredActions.ContainsKey(KeyCode.Escape) || registeredActions[KeyCode.Escape].Count <= 0)
        {
            return 99;
        } else
        {
            return registeredActions[KeyCode.Escape].OrderByDescending(kA => kA.Priority).First().Priority;
        }
    }
}
