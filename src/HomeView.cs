/*
 * The home page: the logged-in player's avatar, name and level, and the entry to the missions
 * screen, whose notification dot (season rewards to claim, or Kate's box ready to open) is
 * redrawn by RefreshNotificationsIcons, with the dock below it. It redraws itself when the player
 * loads or changes.
 */
using UnityEngine;
using UnityEngine.UIElements;
using NewUI;

public class HomeView : UITKView<HomeView>
{
    VisualElement missionsEntry;
    Player shown;

    protected override float SortingOrder => 0f;

    static Player CurrentPlayer => PlayerMng.Instance != null ? PlayerMng.Instance.Player : null;

    void OnEnable() => Show();

    void Update()
    {
        if (CurrentPlayer != shown) Show();
    }

    public void Show()
    {
        shown = CurrentPlayer;
        Root.Clear();
        var page = UITK.E("home");
        var head = UITK.E("home-head");
        if (shown != null)
        {
            head.Add(UITK.Avatar(shown, "home-av"));
            head.Add(UITK.L("home-name komik", shown.Name));
            head.Add(UITK.L("home-lvl", T._("Level {0}", shown.LevelNumber)));
        }
        else head.Add(UITK.L("home-name", T._("Connecting...")));
        page.Add(head);
        missionsEntry = UITK.E("home-entry");
        missionsEntry.Add(UITK.L("fas home-entry-ic", "\uf0ae")); // fa-list-check
        missionsEntry.Add(UITK.L("home-entry-t komik", T._("Missions")));
        UITK.OnClick(missionsEntry, () => View.Open<MissionsView>());
        page.Add(missionsEntry);
        Root.Add(page);
        RefreshNotificationsIcons();
    }

    public void RefreshNotificationsIcons()
    {
        if (missionsEntry == null) return;
        missionsEntry.Q(null, "notif-dot")?.RemoveFromHierarchy();
        if (shown == null) return;
        DockView.Instance.RefreshNotifications();
        var entry = missionsEntry;
        MissionsHandler.LoadSeasonInfos((season, player) =>
        {
            Contract c = ContractHandler.Last;
            bool waiting = (player != null && player.HasUnclaimedRewards) || (c != null && c.BoxCanOpen && !c.BoxOpened);
            if (waiting && entry.panel != null && entry.Q(null, "notif-dot") == null) entry.Add(UITK.NotifDot("home-dot"));
        });
    }
}
