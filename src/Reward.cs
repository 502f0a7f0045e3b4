/*
 * One granted reward parsed from server data: a currency amount ("clintz", "credits", "xp"...) or
 * a card.
 */
public class Reward : ServerObject
{
    public string Type;
    public long Value;
    public Card Card;

    public Reward(Data data)
    {
        SetData(data);
    }

    protected override void SetSpecificData(string key, object value)
    {
        if (key.Equals("card", System.StringComparison.OrdinalIgnoreCase)) Card = value == null ? null : new Card(new Data(value));
        else base.SetSpecificData(key, value);
    }
}
