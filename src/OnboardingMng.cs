/*
 * The player's onboarding steps, kept through SaveHandler: the first step is done once the player
 * has reached a main screen.
 */
public class OnboardingMng
{
    const string FirstStepKey = "ONBOARDING_FIRST_STEP_DONE";

    static OnboardingMng instance;
    public static OnboardingMng Instance => instance ?? (instance = new OnboardingMng());

    bool FirstStepDone => SaveHandler.GetValue<bool>(FirstStepKey);

    public void DoneFirstOnboardingStep()
    {
        if (FirstStepDone) return;
        SaveHandler.SetValue(FirstStepKey, true);
        SaveHandler.SaveNow();
    }
}
