/*
 * The player's standing in the current season.
 */
public class SeasonPlayer : ServerObject
{
    public int Level;
    public bool HasUnclaimedRewards;

    public SeasonPlayer(Data data)
    {
        SetData(data);
    }
}
