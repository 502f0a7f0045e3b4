/*
 * The Ultra finisher's tunables in one asset (Resources/FX/UltraFinisherSettings), with defaults in
 * the field initialisers. LoadOrDefault loads the asset and falls back to a fresh instance with
 * those defaults. This build holds the one tunable its preview stage reads: the cards' size.
 */
using UnityEngine;

namespace NewUI
{
    public class UltraFinisherSettings : ScriptableObject
    {
        [Tooltip("The size of the preview stage's cards, in points.")]
        public Vector2 PreviewCardSize = new Vector2(220f, 300f);

        public static UltraFinisherSettings LoadOrDefault()
        {
            var s = Resources.Load<UltraFinisherSettings>("FX/UltraFinisherSettings");
            return s != null ? s : CreateInstance<UltraFinisherSettings>();
        }
    }
}
