/*
 * Builds and shows the collection grades sheet on every call to Show. First the presenter is
 * refreshed from the player, then the composition is created once and mounted, and then the markup
 * is added to the static box container before SiteModal displays it. The presenter is created
 * lazily and gets its collection counts from GradesServices, which reads CardsDB. The composition
 * is handed CompositionHost, whose MountBox creates a fresh box.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace NewUI
{
    /// <summary>The collection grades modal - the grade ladder, the collection progress, and the avatar frame
    /// of framed grades. GradesPresenter resolves the tiers and progress; this host supplies CardsDB collection
    /// counts and text, and builds the markup imperatively.</summary>
    public static class GradesModal
    {
        // The composition is created lazily on first Show and kept afterwards.
        static readonly IGradesModalCompositionHost compositionHost = new CompositionHost();
        static IGradesModalComposition composition;
        static VisualElement box;

        static IGradesModalComposition CreateComposition(UR.Game.Screens.UiPlatform p)
            => UR.Game.Screens.UiCompositions.Create<IGradesModalCompositionHost, IGradesModalComposition>(p, compositionHost);

        // Resolves the grade tiers, progress, and avatar-frame rules;
        // this host supplies CardsDB collection counts.
        static UR.Game.Screens.Grades.GradesPresenter presenter;
        /// <summary>
        /// The presenter is created on first access and reused, so its tiers and progress reflect
        /// whatever the latest Show passed in.
        /// </summary>
        public static UR.Game.Screens.Grades.GradesPresenter Presenter
            => presenter ?? (presenter = new UR.Game.Screens.Grades.GradesPresenter(new GradesServices()));

        /// <summary>The tier's requirement line, composed from the presenter's structured tile fields.</summary>
        static string Requirement(UR.Game.Screens.Grades.GradeTile t)
            => string.IsNullOrEmpty(t.RequirementKey)
                ? ""
                : (t.RequirementArg < 0
                    ? T._(t.RequirementKey)
                    : T._(t.RequirementKey, t.RequirementArg));

        /// <summary>
        /// With a null p, the presenter receives a null grade and false for having a player.
        /// </summary>
        public static void Show(Player p)
        {
            // The presenter works from the player's stored grade.
            Presenter.Show(p?.Grade, p != null);
            // The platform is read only on the first Show; later calls reuse that same
            // composition.
            if (composition == null) composition = CreateComposition(UiPlatforms.Current());
            // box is read right after Mount, and its only assignment is in MountBox, which the
            // composition reaches through CompositionHost.
            composition.Mount();
            var t = Presenter.Tiles;
            // An intro line leads the piece: what a grade is and how one is earned.
            box.Add(UITK.L("gm-intro", T._("Your grade grows with your collection: the share of the game's characters you own, then the editions you complete. From Divinity on, each grade unlocks its avatar frame.")));
            // Collection progress: the share as a percent with two decimals, and a bar filled to it.
            if (Presenter.ShowProgress)
            {
                float pr = Presenter.Progress;
                var row = UITK.E("gm-prog");
                row.Add(UITK.L("gm-prog-k", T._("Your collection")));
                // Example: a progress of 0.1234 shows "12.34 %" and fills the bar to 12.34 % of
                // the track's width.
                row.Add(UITK.L("gm-prog-v komik", (pr * 100f).ToString("0.00") + " %"));
                var track = UITK.E("gm-bar");
                var fill = UITK.E("gm-fill");
                fill.style.width = Length.Percent(pr * 100f);
                track.Add(fill);
                row.Add(track);
                box.Add(row);
            }
            // Two tiers per row; the row's right tile has no right margin.
            var grid = UITK.E("gm-grid");
            // Tiles keep the presenter's order, and i drives both the margin and the roll-in
            // delay.
            for (int i = 0; i < t.Length; i++)
            {
                string code = t[i].Code;
                bool mine = t[i].Mine;
                // Mine takes precedence over Below, so the player's own tier gets mine and not
                // done; tiers that are neither get no extra class.
                var tile = UITK.E("gm-tile" + (mine ? " mine" : t[i].Below ? " done" : ""));
                // Example: tiles at i = 0 and 2 take a 2 % right margin, while i = 1 and 3 take
                // none.
                tile.style.marginRight = i % 2 == 0 ? Length.Percent(2) : 0f;
                var ic = UITK.E("gm-ic");
                // Show the player's avatar in the grade's frame when the grade has one.
                if (t[i].Framed)
                {
                    var av = UITK.E("av gm-av");
                    av.style.unityBackgroundScaleMode = ScaleMode.ScaleAndCrop;
                    UITK.LoadRemote(p.PictureURL, av);
                    // When the overlay is null, the avatar is shown without a frame.
                    var ring = UITK.AvatarFrameOverlay(code);
                    if (ring != null) av.Add(ring);
                    ic.Add(av);
                }
                else
                {
                    ic.Add(UITK.L("fas gm-medal", "\uF5A2"));
                }
                tile.Add(ic);
                var body = UITK.E("gm-b");
                var nr = UITK.E("gm-nr");
                nr.Add(UITK.L("gm-n komik", code.ToUpperInvariant()));
                if (mine) nr.Add(UITK.L("gm-mine komik", T._("Your grade").ToUpperInvariant()));
                else if (t[i].Below) nr.Add(UITK.L("fas gm-ok", "\uF00C"));
                body.Add(nr);
                body.Add(UITK.L("gm-req", Requirement(t[i])));
                tile.Add(body);
                // "Pre" is removed 40 ms after mount, 25 ms apart per tile, so the tiles roll in.
                tile.AddToClassList("pre");
                // Example: the fourth tile (i = 3) loses pre at 40 + 75 = 115 ms.
                tile.schedule.Execute(() => tile.RemoveFromClassList("pre")).StartingIn(40 + 25 * i);
                grid.Add(tile);
            }
            box.Add(grid);
            SiteModal.Show(T._("Collection grades"), box, "gm-sheet");
        }

        // Supplies CardsDB's collection counts to the presenter.
        sealed class GradesServices : UR.Game.Screens.Grades.IGradesServices
        {
            /// <summary>
            /// The two count properties dereference CardsDB.Instance, so they can be read only
            /// while HasCollection is true.
            /// </summary>
            public bool HasCollection => CardsDB.Instance != null;
            public int OwnedDistinct => CardsDB.Instance.GetTotalOwnedDistinct();
            public int TotalCards => CardsDB.Instance.GetTotalCards();
        }

        /// <summary>The host-side surface the composition calls into.</summary>
        sealed class CompositionHost : IGradesModalCompositionHost
        {
            public void MountBox() => GradesModal.MountBox();
        }

        /// <summary>The sheet's container: the intro line, the progress row, and the grid
        /// are added to it in Show.</summary>
        static void MountBox()
        {
            // Each call replaces box with a new, empty container, so content from an earlier Show
            // is not carried over.
            box = UITK.E("gm");
        }
    }
}
