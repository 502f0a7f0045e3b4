/*
 * The dock along the bottom of the screens: Home and Missions, with a badge on Missions counting
 * the friend dares that wait for the player's answer; RefreshNotifications redraws it from the
 * server.
 */
using UnityEngine.UIElements;
using NewUI;

public class DockView : UITKView<DockView>
{
    Label badge;

    protected override float SortingOrder => 30f;

    void OnEnable()
    {
        Root.Clear();
        var dock = UITK.E("dock");
        dock.Add(UITK.Btn("dock-item", T._("Home"), () => HomeScene.Instance.OnHome()));
        var missions = UITK.Btn("dock-item", T._("Missions"), () => View.Open<MissionsView>());
        badge = UITK.L("dock-badge", "");
        badge.style.display = DisplayStyle.None;
        missions.Add(badge);
        dock.Add(missions);
        Root.Add(dock);
    }

    public void RefreshNotifications()
    {
        if (!DaresHandler.IsEnabled) { badge.style.display = DisplayStyle.None; return; }
        DaresHandler.GetState((received, active, sent, owed, owedBy) =>
        {
            badge.text = received.Count.ToString();
            badge.style.display = received.Count > 0 ? DisplayStyle.Flex : DisplayStyle.None;
        });
    }
}
