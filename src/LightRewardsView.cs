/*
 * The light reward display: a small panel at the top of the screen listing the rewards, which goes
 * away after a few seconds or on a tap.
 */
using System.Collections.Generic;
using NewUI;

public class LightRewardsView : UITKView<LightRewardsView>
{
    const long ShowMs = 4000;

    protected override float SortingOrder => 65f;

    public void ShowRewards(List<Reward> rewards)
    {
        Root.Clear();
        var panel = UITK.E("light-rewards");
        foreach (Reward r in rewards ?? new List<Reward>()) panel.Add(RewardsView.Cell(r));
        UITK.OnClick(panel, panel.RemoveFromHierarchy);
        Root.Add(panel);
        UITK.Once(panel, panel.RemoveFromHierarchy, ShowMs);
    }
}
