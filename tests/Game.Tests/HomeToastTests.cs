/*
 * The home toasts, reached through Toasts.Instance as the game's code reaches them.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

/// <summary>
/// Boots the toast service and checks each kind of toast in the text dump of the view's document.
/// </summary>
public class HomeToastTests : EngineTest
{
    [Fact]
    public void ToastsShowOnTheHomeAndActionsRun()
    {
        EngineHost.RunBootMethods(typeof(NewUI.HomeToastService).Assembly, RuntimeInitializeLoadType.BeforeSceneLoad);
        // The boot methods alone do not make Toasts.Instance; it appears once a HomeToastView is
        // spawned.
        Assert.Null(Toasts.Instance);
        NewUI.HomeToastView view = Spawn<NewUI.HomeToastView>();
        VisualElement root = view.GetComponent<UIDocument>().rootVisualElement;

        Toasts.Instance.ShowToast("Saved");
        Assert.Contains("\"Saved\"", UIDump.Dump(root));
        EngineHost.Run(250);   // five seconds
        // The toast has been removed by the end of that time.
        Assert.DoesNotContain("Saved", UIDump.Dump(root));

        bool acted = false;
        Toasts.Instance.ShowActionToast("New mission", "Open", () => acted = true);
        // An action toast has exactly one button; Single fails otherwise.
        Button open = root.Query<Button>().ToList().Single();
        using (ClickEvent e = ClickEvent.GetPooled()) { e.target = open; open.SendEvent(e); }
        Assert.True(acted);
        // Clicking the button runs the action and removes the toast, leaving the root empty.
        Assert.Equal(0, root.childCount);

        Toasts.Instance.ShowWave("Kate", 1002);
        // The wave toast is built from the sender's name.
        Assert.Contains("\"Kate waves at you!\"", UIDump.Dump(root));
    }
}
