/*
 * The deck format sheet: a format from the server stand-in, checked against the player's deck,
 * shows its criteria met or not; the button, the scrim and Escape close it.
 */
using UnityEngine;
using UnityEngine.UIElements;
using UR.Game.Screens.FormatInfos;
using Xunit;
using static ProgressedMissionsTests;

public class FormatInfosTests : ServerTest
{
    [Fact]
    public void FormatSheetMarksEachCriterionAndClosesThreeWays()
    {
        Login();
        Spawn<KeyboardMng>();
        FormatInfosUITKView view = SceneView<FormatInfosUITKView>(50f);
        VisualElement root = view.GetComponent<UIDocument>().rootVisualElement;
        EngineHost.Run(2);

        foreach (System.Action close in new System.Action[]
        {
            () => Click(root.Q(className: "close-btn")),
            () => Click(root.Q(className: "scrim")),
            () => EngineHost.PressKey(KeyCode.Escape),
        })
        {
            DeckFormat.Load(1, view.Show);
            Until(() => root.Q(className: "sheet").ClassListContains("on"));
            string sheet = UIDump.Dump(root);
            Assert.Contains("Label .h3 \"Classic\"", sheet);
            Assert.Equal(3, sheet.Split("VisualElement .rift-obj").Length - 1);
            Assert.Equal(2, sheet.Split(".rift-obj .done").Length - 1);
            Assert.Contains("\"Exactly 8 cards in the deck (3 now)\"", sheet);
            Assert.Equal(PickingMode.Position, root.pickingMode);

            EngineHost.Run(30);   // past the keyboard's document cache
            close();
            Until(() => !root.Q(className: "sheet").ClassListContains("on"));
            Assert.False(root.Q(className: "scrim").ClassListContains("on"));
            Assert.Equal(PickingMode.Ignore, root.pickingMode);
        }
    }
}
