/*
 * The season details: the season's title, lore, the player's level out of the maximum (and how
 * many levels are free), a gauge and the time left.
 */
using UnityEngine;
using UnityEngine.UIElements;
using NewUI;

public class SeasonLevelUITKView : UITKView<SeasonLevelUITKView>
{
    public void Show(MissionSeason season, SeasonPlayer player)
    {
        VisualElement body = Sheet(season.Title, "season-sheet");
        if (!string.IsNullOrEmpty(season.Description)) body.Add(UITK.L("season-lore", season.Description));
        int level = player != null ? player.Level : 0;
        body.Add(UITK.L("season-lvl komik", T._("Level {0} / {1}", level, season.MaxLevel)));
        body.Add(UITK.Bar(season.MaxLevel > 0 ? (float)level / season.MaxLevel : 0f));
        body.Add(UITK.L("season-free", T._("Levels 1 to {0} are free; the others are in the Prisma zone.", season.MaxFreeLevel)));
        long end = season.EndTimestamp;
        body.Add(UITK.Countdown(() => end - AcuteUtils.Timestamp, true, "season-time"));
    }
}
