/*
 * A repeating shine across a call-to-action: a light band that crosses the button every few
 * seconds for as long as the button is shown.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace NewUI
{
    public static class CtaSweep
    {
        const float Period = 3f, Cross = 0.6f;

        public static void Register(VisualElement cta)
        {
            var band = UITK.E("cta-sweep");
            band.pickingMode = PickingMode.Ignore;
            cta.Add(band);
            float t0 = Time.realtimeSinceStartup;
            // The band runs from -100 % to 200 % of the button's width in the first Cross seconds of each period.
            band.schedule.Execute(() =>
            {
                float t = (Time.realtimeSinceStartup - t0) % Period;
                band.style.translate = new Translate(Length.Percent(-100f + 300f * Mathf.Clamp01(t / Cross)), 0f);
            }).Every(16);
        }
    }
}
