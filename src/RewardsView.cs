/*
 * The full reward reveal: a sheet listing every reward granted, card thumbnails with their names
 * and currencies with their amounts, and a button to collect them.
 */
using System.Collections.Generic;
using UnityEngine.UIElements;
using NewUI;

public class RewardsView : UITKView<RewardsView>
{
    protected override float SortingOrder => 70f;

    public void ShowRewards(List<Reward> rewards)
    {
        VisualElement body = Sheet(T._("Rewards"), "rewards-sheet");
        var grid = UITK.E("rw-grid");
        foreach (Reward r in rewards) grid.Add(Cell(r));
        body.Add(grid);
        body.Add(UITK.Btn("gbtn komik block", T._("Collect"), Close));
    }

    /// <summary>One reward: its card, or its currency art and amount.</summary>
    public static VisualElement Cell(Reward r)
    {
        var cell = UITK.E("rw-cell");
        if (r.Card != null)
        {
            cell.Add(UITK.CardThumb(r.Card, r.Card.Level, "rw-card", false));
            cell.Add(UITK.L("rw-l", r.Card.Name));
            return cell;
        }
        string type = (r.Type ?? "").ToLowerInvariant();
        cell.Add(RewardAnim.Element(type, r.Value, "rw-cur", false) ?? UITK.RichText("rw-cur", "<sprite name=" + type + ">", 40));
        cell.Add(UITK.L("rw-l komik", AcuteText.GetCleanNumber(r.Value) + " " + type));
        return cell;
    }
}
