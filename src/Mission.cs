/*
 * A mission definition: its goal, dates, prerequisite, look and category, filled from the
 * server's mission object.
 */
public class Mission : ServerObject
{
    public int ID;
    public string Name;
    public string Description;
    public int Quantity;            // the goal
    public int DateEnd;             // unix seconds
    public int MissionBeforeID;     // 0 = no prerequisite
    public string Rarity;
    public string IconName;
    public int Points;
    public int CategoryID;
    public bool BlackMarket;

    public Mission(Data data)
    {
        SetData(data);
    }

    public bool IsBlackMarket()
    {
        return BlackMarket;
    }
}
