/*
 * The modal popup manager: shows a titled message; Closed fires when the popup closes.
 */
using System;

public interface IPopups
{
    bool Live { get; }
    event Action Closed;
    void Show(string title, string message, bool blocking);
}
