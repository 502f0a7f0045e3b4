/*
 * A dare between two friends on one mission: who dared whom, the goal, the deadlines and the
 * target's answer (0 = not answered yet).
 */
public class Dare : ServerObject
{
    public long ID;
    public int IDChallenger;
    public int IDTarget;
    public int IDMission;
    public string MissionLabel;
    public int QuantityGoal;
    public long AcceptDeadline;
    public long MissionDateEnd;
    public int Status;

    public Dare(Data data)
    {
        SetData(data);
    }
}
