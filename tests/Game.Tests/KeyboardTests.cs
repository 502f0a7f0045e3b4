/*
 * Key routing and the layered Escape.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UIElements;
using Xunit;

/// <summary>
/// Each test boots the keyboard code and spawns a fresh KeyboardMng. fired records the names of the
/// actions that ran, in order.
/// </summary>
public class KeyboardTests : EngineTest
{
    readonly KeyboardMng keyboard;
    readonly List<string> fired = new List<string>();

    public KeyboardTests()
    {
        EngineHost.RunBootMethods(typeof(KeyboardMng).Assembly, RuntimeInitializeLoadType.BeforeSceneLoad);
        keyboard = Spawn<KeyboardMng>();
    }

    /// <summary>
    /// Registers an action that appends its name to fired. With ignoreFields set, the action still
    /// fires while a text field has the focus, as the first test shows.
    /// </summary>
    KeyboardActionClass Action(string name, int priority, KeyCode key, bool ignoreFields = false)
    {
        var actions = new UnityEvent();
        actions.AddListener(() => fired.Add(name));
        var action = new KeyboardActionClass(priority, key, actions, ignoreFields);
        keyboard.RegisterAction(action);
        return action;
    }

    /// <summary>
    /// One step after the key press lets the manager handle the key on that frame.
    /// </summary>
    void Press(KeyCode key)
    {
        EngineHost.PressKey(key);
        EngineHost.Step();
    }

    /// <summary>
    /// Focuses a TextField in a new document, so the manager sees the player typing.
    /// </summary>
    static TextField FocusedField()
    {
        var doc = Spawn<UIDocument>("form");
        doc.rootVisualElement.pickingMode = PickingMode.Ignore;
        var field = new TextField();
        doc.rootVisualElement.Add(field);
        field.Focus();
        return field;
    }

    [Fact]
    public void TheHighestPriorityActionFiresUnlessATextFieldHasTheFocus()
    {
        Action("low", 1, KeyCode.Return);
        Action("high", 5, KeyCode.Return);
        Action("high-later", 5, KeyCode.Return);
        Press(KeyCode.Return);
        // The highest priority wins. Of the two actions at priority 5, only "high", registered
        // first, fires.
        Assert.Equal(new[] { "high" }, fired);

        TextField field = FocusedField();
        Assert.True(keyboard.IsTypingInAnyField());
        Press(KeyCode.Return);
        // While a field has the focus, Return runs no ordinary action.
        Assert.Single(fired);
        KeyboardActionClass submit = Action("submit", 9, KeyCode.Return, true);
        Press(KeyCode.Return);
        // The priority-9 action that ignores fields fires even though the field has the focus.
        Assert.Equal("submit", fired[1]);

        keyboard.UnregisterAction(submit);
        field.Blur();
        Press(KeyCode.Return);
        // Once submit is unregistered and the field is blurred, the priority-5 "high" fires again.
        Assert.Equal(new[] { "high", "submit", "high" }, fired);
    }

    [Fact]
    public void EscapeBlursThenCancelsLayersThenRunsItsAction()
    {
        TextField field = FocusedField();
        SettingsView.Instance.Show();
        // The first Escape only takes the focus from the field, and the settings stay open.
        Press(KeyCode.Escape);
        Assert.False(keyboard.IsTypingInAnyField());
        Assert.True(SettingsView.Instance.IsOpen);
        Press(KeyCode.Escape);
        // The second Escape closes the settings layer.
        Assert.False(SettingsView.Instance.IsOpen);

        Action("close-sheet", 3, KeyCode.Escape);
        // A registered Escape action's priority is reported as the highest Escape priority.
        Assert.Equal(3, keyboard.GetHighestEscapePriority());
        Press(KeyCode.Escape);
        Assert.Equal(new[] { "close-sheet" }, fired);
    }

    [Fact]
    public void EscapeFallsBackToTheDesktopLayerThenTheTopScrimThenHomeOrInAFightTheSettings()
    {
        GenericPopupView.Instance.Show("Title", "Text");
        keyboard.TriggerEscape();
        // TriggerEscape closes an open generic popup first.
        Assert.False(GenericPopupView.Instance.IsOpen);

        var doc = Spawn<UIDocument>("sheet");
        // A document sorted above the rest with a shop-scrim element counts as a modal. Escape
        // clicks its scrim, whose handler hides the document.
        doc.sortingOrder = 20;
        var scrim = new VisualElement();
        scrim.AddToClassList("shop-scrim");
        scrim.RegisterCallback<ClickEvent>(_ => doc.rootVisualElement.style.display = DisplayStyle.None);
        doc.rootVisualElement.Add(scrim);
        EngineHost.Run(30);   // past the document cache's half second
        Assert.True(keyboard.AnyModalOpen());
        keyboard.TriggerEscape();
        Assert.False(keyboard.AnyModalOpen());

        HomeView.Instance.gameObject.SetActive(false);   // a screen is open over the home
        keyboard.TriggerEscape();
        // With only a screen over the home left, Escape brings the home back.
        Assert.True(HomeView.Instance.isActiveAndEnabled);

        Spawn<SettingsMng>();
        // This flag is static and is reset in the finally block. With it set, Escape opens the
        // settings instead of going home.
        BattleMng.Presentation.SceneOpen = true;          // in a fight there is no home to go back to
        try
        {
            keyboard.TriggerEscape();
            Assert.True(SettingsView.Instance.IsOpen);
        }
        finally
        {
            BattleMng.Presentation.SceneOpen = false;
        }
    }
}
