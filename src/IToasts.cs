/*
 * The non-blocking notification surface: a plain toast, a toast with an action, a wave.
 */
using System;

public interface IToasts
{
    bool Live { get; }
    void ShowToast(string text);
    void ShowActionToast(string text, string actionLabel, Action onAction);
    void ShowWave(string senderName, int senderID);
}
