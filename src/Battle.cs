/*
 * One fight: the round being played (0 before the first) and the fight mode's ID.
 */
public class Battle : ServerObject
{
    public int Round;
    public int BattleRuleID;

    public Battle(Data data)
    {
        SetData(data);
    }
}
