/*
 * A card as the server describes it: its ID, name and level.
 */
public class Card : ServerObject
{
    public int ID;
    public string Name;
    public int Level;

    public Card(Data data)
    {
        SetData(data);
    }
}
