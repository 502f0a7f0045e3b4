/*
 * The daily contract with Kate: three tasks, a box that opens once they are done, and a loyalty
 * stamp card. Times are on the server's clock; SecondsLeft is computed live on the local clock.
 */
using System;
using System.Collections.Generic;

public class Contract : ServerObject
{
    public bool IsOpen;
    public bool IsWelcome;
    public bool BoxOpened;
    public bool BoxCanOpen;
    public bool CardJokerUsed;
    public int CardSize;
    public int CardStamps;
    public long EndsAt;
    public long NextContractAt;
    public long ServerNow;
    public List<ContractTask> Tasks;
    readonly long clockSkew;    // server clock minus local clock when the contract came

    public Contract(Data data)
    {
        SetData(data);
        clockSkew = ServerNow - AcuteUtils.Timestamp;
    }

    public long SecondsLeft { get { return Math.Max(0, EndsAt - clockSkew - AcuteUtils.Timestamp); } }

    protected override void SetSpecificData(string key, object value)
    {
        if (key.Equals("tasks", StringComparison.OrdinalIgnoreCase)) Tasks = (value as List<object>)?.ConvertAll(t => new ContractTask(new Data(t)));
        else base.SetSpecificData(key, value);
    }
}
