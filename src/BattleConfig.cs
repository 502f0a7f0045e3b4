/// <summary>
/// Converts game status between the enum and lowercase strings in both directions; matching is
/// exact and case-sensitive, so "Timeout" parses to UNKNOWN, and UNKNOWN is written as "unknown",
/// which parses back to UNKNOWN.
/// </summary>
public class BattleConfig
{
    public enum GAMESTATUS
    {
        UNKNOWN,
        TIMEOUT,
        PLAYING,
        LEFT,
        DONE
    }

    public static GAMESTATUS GetGameStatusFromString(string gameStatus)
    {
        switch(gameStatus)
        {
            case "timeout":
                return GAMESTATUS.TIMEOUT;
            case "playing":
                return GAMESTATUS.PLAYING;
            case "left":
                return GAMESTATUS.LEFT;
            case "done":
                return GAMESTATUS.DONE;
        }
        // Reached for any string not matched above, including null and "unknown".
        return GAMESTATUS.UNKNOWN;
    }

    public static string GetStringFromGameStatus(GAMESTATUS gameStatus)
    {
        switch( gameStatus )
        {
            case GAMESTATUS.TIMEOUT:
                return "timeout";
            case GAMESTATUS.PLAYING:
                return "playing";
            case GAMESTATUS.LEFT:
                return "left";
            case GAMESTATUS.DONE:
                return "done";
        }
        return "unknown";
    }
}
