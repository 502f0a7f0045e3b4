/*
 * The boot screens: the intro (then onDone), the bug-report log, and the two-factor prompt with
 * its code field and two other choices.
 */
using System;

public interface IBootScreens
{
    void ShowIntro(Action onDone);
    void AddBugReportLog(string log);
    void Show2FA(Action<string> onCode, Action onChoiceA, Action onChoiceB, bool cancellable);
}
