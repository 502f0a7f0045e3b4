/*
 * Forwards IToasts requests to the HomeToastView singleton. It registers itself with Services
 * before the first scene loads so callers can look it up early, and it keeps no state of its own.
 */
using System;
using UnityEngine;

namespace NewUI
{
    /// <summary>The app's non-blocking notification surface (IToasts): registered at boot, it proxies
    /// to HomeToastView. Behaviors stay decoupled from the UI; Live reports whether the view is mounted.</summary>
    public class HomeToastService : IToasts
    {
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void Register() => Services.Register<IToasts>(new HomeToastService());

        public bool Live => HomeToastView.Instance != null;
        /// <summary>
        /// Instance is dereferenced without a check, so every show call requires Live to be true.
        /// </summary>
        public void ShowToast(string text) => HomeToastView.Instance.ShowToast(text);
        public void ShowActionToast(string text, string actionLabel, Action onAction) => HomeToastView.Instance.ShowActionToast(text, actionLabel, onAction);
        public void ShowWave(string senderName, int senderID) => HomeToastView.Instance.ShowWave(senderName, senderID);
    }
}
