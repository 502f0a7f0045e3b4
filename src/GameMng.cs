/*
 * Boots the game when the object is enabled. It sets up the tween pool, applies saved settings,
 * starts a coroutine that polls for the daily refresh, and hands control to the boot intro, whose
 * completion starts the server connection. The current ClientParams come from SetParams. The
 * coroutine reads their next-refresh timestamp to decide when to reload the player and refetch the
 * general config. Error and exception log lines are copied into the bug report.
 */
using UnityEngine;
using System.Collections;

public class GameMng : MonoBehaviour
{
    public static GameMng Instance;
    public GameMng()
    {
        Instance = this;
    }

    // ---  Parameters ---
    private ClientParams clientParameters;
    public ClientParams ClientParameters { get { return clientParameters; } }

    // --- Events ---
    private bool clubChatAvailable = false;
    /// <summary>
    /// The event fires on every assignment, even when the value is unchanged.
    /// </summary>
    public bool ClubChatAvailable { get { return clubChatAvailable; } set { clubChatAvailable = value; OnClubChatAvailabilityChanged?.Invoke(value);  } }
    public delegate void ClubChatAvailabilityChange(bool value);
    public event ClubChatAvailabilityChange OnClubChatAvailabilityChanged;

    // --- Coroutines ---
    private Coroutine checkIfShouldDailyRefreshCr;
    public void OnEnable()
    {
        StartGame();
        Application.logMessageReceived += HandleLog;
    }

    public void OnDisable()
    {
        Application.logMessageReceived -= HandleLog;
    }

    //GAME METHODS
    private void StartGame()
    {
        // LeanTween's init sets how many tweens can run at once, so it runs before anything
        // tweens.
        LeanTween.init(1200);
        SettingsMng.Instance.ApplySettingsAtStart();
        Coroutines.SecureStart(CheckIfShouldDailyRefresh(), ref checkIfShouldDailyRefreshCr);

        // Boot/splash owns the game from here; once the intro finishes it hands the connect off.
        Views.Boot.ShowIntro(() => { ServerMng.Instance.Connect(); HomeScreen.Instance.OnHome(); });
    }

    public void StopGame()
    {
        Application.Quit();
    }

    // --- General methods ---
    public void SetParams(Data data)
    {
        clientParameters = new ClientParams(data);
    }

    // Errors and exceptions are forwarded to the bug report's log attachment.
    private void HandleLog(string logString, string stackTrace, LogType type)
    {
        if (type == LogType.Error || type == LogType.Exception)
            Views.Boot.AddBugReportLog("[TYPE] : " + type + "\n[ERROR] : " + logString + "\n[STACKTRACE] : " + stackTrace);
    }

    private IEnumerator CheckIfShouldDailyRefresh()
    {
        // Checked every 15 seconds while this object is itself active. The refresh condition stays
        // true on each tick until SetParams stores parameters whose next-refresh timestamp lies
        // ahead.
        while (gameObject.activeSelf)
        {
            if (clientParameters != null && PlayerMng.Instance.IsConnected && PlayerMng.Instance.Player != null && clientParameters.TimestampNextDailyRefresh < AcuteUtils.Timestamp)
            {
                // A random delay of 0 to 10 seconds spreads clients' reload requests instead of
                // sending them all in the same instant.
                LeanTween.delayedCall(Random.Range(0f, 10f), () =>
                {
                    PlayerMng.Instance.LoadPlayer(gameObject);

                    API.DoSingleApiCall(new APICall("general.config", null, (Data data, ErrorsData errors) =>
                    {
                        // On errors the previous parameters, and their timestamp, stay in place.
                        if (errors != null && errors.HasErrors())
                            return;

                        SetParams(data);
                    }));
                });
            }

            yield return new WaitForSeconds(15);
        }
    }
}
