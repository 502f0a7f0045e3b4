/*
 * The season pass's features: a feature opens at its player level (seasons at level 10), so it is
 * unlocked once the logged-in player has reached it.
 */
public class ClintCityPassView
{
    const int SeasonsLevel = 10;

    static ClintCityPassView instance;
    public static ClintCityPassView Instance => instance ?? (instance = new ClintCityPassView());

    public bool IsFeatureUnlocked(PassFeature feature)
    {
        Player p = PlayerMng.Instance != null ? PlayerMng.Instance.Player : null;
        return p != null && feature == PassFeature.Seasons && p.LevelNumber >= SeasonsLevel;
    }
}
