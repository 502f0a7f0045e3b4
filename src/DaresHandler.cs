/*
 * Friend dares: the player's dares (received, the active one, sent), the answers to a received
 * dare, a new dare on a friend, and another player's progress on the dare missions. The answers
 * given are also noted for the session.
 */
using System;
using System.Collections.Generic;

public static class DaresHandler
{
    static readonly Dictionary<int, bool> answers = new Dictionary<int, bool>();  // challenger → accepted

    /// <summary>Whether the player can dare; the server's last state says so.</summary>
    public static bool IsEnabled { get; private set; } = true;

    public static void GetState(Action<List<Dare>, Dare, List<Dare>, long, long> done)
    {
        ServerCalls.Send("dares.state", null, d =>
        {
            IsEnabled = d.Get<bool>("enabled");
            Dare active = d.GetData("active").IsNull() ? null : new Dare(d.GetData("active"));
            done(ServerCalls.List(d, "received", x => new Dare(x)), active, ServerCalls.List(d, "sent", x => new Dare(x)),
                d.Get<long>("owed"), d.Get<long>("owedBy"));
        });
    }

    public static void Accept(long id, Action<Dare> done)
    {
        ServerCalls.Send("dares.accept", new Dictionary<string, object> { ["id"] = id }, d => done(new Dare(d.GetData("dare"))), Alert);
    }

    public static void Decline(long id, Action done)
    {
        ServerCalls.Send("dares.decline", new Dictionary<string, object> { ["id"] = id }, d => done(), Alert);
    }

    public static void NoteAccepted(int challengerId) { answers[challengerId] = true; }

    public static void NoteDeclined(int challengerId) { answers[challengerId] = false; }

    /// <summary>Dares the target; once sent, says so and redraws the dares of the open missions screen.</summary>
    public static void StartDare(Player target)
    {
        ServerCalls.Send("dares.start", new Dictionary<string, object> { ["target"] = target.ID }, d =>
        {
            GenericPopupView.Instance.Show(T._("Dare sent"), T._("You dared {0}: {1}", target.Name, d.GetData("dare").Get<string>("missionLabel")));
            (View.Current as MissionsView)?.RefreshDares();
        }, Alert);
    }

    /// <summary>Whether the player can be dared (else why not), and their progress on the dare missions.</summary>
    public static void GetPlayerMissions(int idPlayer, Action<bool, string, List<DareMission>> done, bool silent)
    {
        ServerCalls.Send("dares.playerMissions", new Dictionary<string, object> { ["player"] = idPlayer },
            d => done(d.Get<bool>("dareable"), d.Get<string>("reason"), ServerCalls.List(d, "missions", m => new DareMission(m))),
            errors => { if (!silent) Alert(errors); });
    }

    static void Alert(ErrorsData errors)
    {
        string code = errors != null && errors.HasErrors() ? errors.Errors[0].ErrorCode : "connection_lost";
        GenericPopupView.Instance.Show(T._("Friend dares"), T._(code));
    }
}
