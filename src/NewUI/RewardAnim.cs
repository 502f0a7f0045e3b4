/*
 * The animated icon of a currency reward (clintz, credits, xp): its art from Resources
 * "UITK/Rewards/<currency>" bobbing gently, with the amount when there is one. Null when the
 * currency has no art, so the caller falls back to a sprite in rich text.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace NewUI
{
    public static class RewardAnim
    {
        public static VisualElement Element(string currency, double amount, string classes, bool large)
        {
            var art = Resources.Load<Texture2D>("UITK/Rewards/" + currency);
            if (art == null) return null;
            var box = UITK.E("reward-anim " + currency + " " + classes + (large ? " large" : ""));
            var icon = UITK.E("reward-anim-ic");
            icon.style.backgroundImage = new StyleBackground(art);
            icon.pickingMode = PickingMode.Ignore;
            box.Add(icon);
            if (amount > 0) box.Add(UITK.L("reward-anim-n komik", AcuteText.GetCleanNumber(amount)));
            float t0 = Time.realtimeSinceStartup;
            icon.schedule.Execute(() =>
                icon.style.translate = new Translate(0f, 4f * Mathf.Sin((Time.realtimeSinceStartup - t0) * Mathf.PI))).Every(16);
            return box;
        }
    }
}
