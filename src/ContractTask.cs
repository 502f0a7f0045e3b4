/*
 * One task of Kate's contract: the mission it follows, its slot ("quick", "mode", "discovery"),
 * texts, progress and the reward lines waiting in Kate's box.
 */
using System.Collections.Generic;

public class ContractTask : ServerObject
{
    public int MissionID;
    public string Slot;
    public string Name;
    public string Description;
    public int Progress;
    public int Goal;
    public bool IsDone;
    public List<string> RewardsDescription;

    public ContractTask(Data data)
    {
        SetData(data);
    }

    protected override void SetSpecificData(string key, object value)
    {
        if (key.Equals("rewardsDescription", System.StringComparison.OrdinalIgnoreCase)) RewardsDescription = (value as List<object>)?.ConvertAll(l => l?.ToString());
        else base.SetSpecificData(key, value);
    }
}
