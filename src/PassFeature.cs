/*
 * The features of the season pass that open with the player's level.
 */
public enum PassFeature
{
    Seasons,
}
