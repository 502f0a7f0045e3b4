/*
 * The collection grades modal for the logged-in player (grade, collection and picture from the
 * server stand-in), and with no player.
 */
using UnityEngine.UIElements;
using Xunit;
using static ProgressedMissionsTests;

public class GradesTests : ServerTest
{
    [Fact]
    public void GradesModalMarksThePlayersGradeWithProgressAndFramesAndOpensWithoutAPlayer()
    {
        Login();
        Until(() => CardsDB.Instance != null);
        Player p = PlayerMng.Instance.Player;
        p.Grade = "hero";
        NewUI.GradesModal.Show(p);
        Until(() => Shows("Collection grades") && Dump().Contains("gm-av .loaded") && !Dump().Contains(".pre"));
        string dump = Dump();
        Assert.Contains("\"75.00 %\"", dump);                                  // 3 of the 4 cards
        Assert.True(Find("HERO").parent.parent.parent.ClassListContains("mine"));
        Assert.Equal(3, dump.Split("gm-tile .done").Length - 1);               // novice, senior, veteran
        Assert.True(Shows("YOUR GRADE") && Shows("10 % of the game's characters") && Shows("Every character of the game"));
        Assert.Equal(3, dump.Split(".avatar-frame").Length - 1);               // divinity and up

        NewUI.GradesModal.Show(null);
        Until(() => !Dump().Contains(".gm-tile .pre"));
        dump = Dump();
        Assert.True(Shows("Collection grades") && Shows("ETERNAL"));
        Assert.False(Shows("YOUR GRADE") || dump.Contains(".gm-prog") || dump.Contains(".gm-av"));
        Assert.Equal(12, dump.Split("VisualElement .gm-tile").Length - 1);
    }
}
