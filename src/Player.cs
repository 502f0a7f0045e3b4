/*
 * The public data of a player, the logged-in one or another, filled from the server's player
 * object (same-named fields, case-insensitive), and whether the game certified them.
 */
public class Player : ServerObject
{
    public int ID;
    public string Name;
    public int LevelNumber;
    public long RegistrationTime;   // unix seconds, 0 = unknown
    public bool IsFriend;
    public string Grade;
    public string PictureURL;
    public bool Certified;

    public Player(Data data)
    {
        SetData(data);
    }
}
