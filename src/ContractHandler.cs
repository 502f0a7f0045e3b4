/*
 * Kate's daily contract: its last known state and the last box claim, the server calls that
 * refresh it and open the box, and OnChanged after every change.
 */
using System;
using System.Linq;

public static class ContractHandler
{
    public static event Action OnChanged;

    public static Contract Last { get; private set; }
    public static ContractClaim LastClaim { get; private set; }

    public static bool IsTask(int missionId)
    {
        return Last != null && Last.Tasks != null && Last.Tasks.Any(t => t.MissionID == missionId);
    }

    public static void Refresh(Action done)
    {
        ServerCalls.Send("contract.get", null, d =>
        {
            Set(d);
            done?.Invoke();
        });
    }

    /// <summary>Opens the box; on an error the state is fetched again, so the screen redraws.</summary>
    public static void Claim(Action<ContractClaim> done)
    {
        ServerCalls.Send("contract.claim", null, d =>
        {
            LastClaim = new ContractClaim(d.GetData("claim"));
            Set(d);
            done?.Invoke(LastClaim);
        }, _ => Refresh(null));
    }

    static void Set(Data d)
    {
        Last = d.GetData("contract").IsNull() ? null : new Contract(d.GetData("contract"));
        OnChanged?.Invoke();
    }
}
