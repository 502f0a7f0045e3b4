/*
 * One level of the current season's reward track: its number, whether the player has reached it
 * and whether its rewards were claimed.
 */
public class SeasonLevel : ServerObject
{
    public int ID;
    public bool Available;
    public bool Claimed;

    public SeasonLevel(Data data)
    {
        SetData(data);
    }
}
