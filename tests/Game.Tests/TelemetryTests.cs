/*
 * Onboarding telemetry: buffered, sent as telemetry.log at twelve events and when the game pauses,
 * never without an access token, with its once-only flags kept across runs.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class TelemetryTests : ServerTest
{
    int Sent(string name) => Server.TelemetryEvents.Count(e => (string)e["name"] == name);

    [Fact]
    public void EventsAreBufferedThenSentInBatches()
    {
        for (int i = 0; i < 13; i++) Telemetry.Tap("before_login");
        EngineHost.Run(10);
        Assert.Equal(0, Sent("before_login"));

        Login();
        Telemetry.Flush();
        Assert.True(EngineHost.RunUntil(() => SaveHandler.GetValue<bool>("TELEMETRY_FIRST_OPEN")));
        Assert.Equal(13, Sent("before_login"));
        var first = Server.TelemetryEvents.First(e => (string)e["name"] == "before_login");
        Assert.Equal("desktop", (string)first["platform"]);
        Assert.Equal(1001, (int)first["playerId"]);

        for (int i = 0; i < 11; i++) Telemetry.Dock("missions");
        EngineHost.Run(20);
        Assert.Equal(0, Sent("dock_missions"));
        Telemetry.ScreenView(Telemetry.Screen.MissionsView);
        Assert.True(EngineHost.RunUntil(() => Sent("dock_missions") == 11));

        Telemetry.VisaMilestone(Telemetry.MilestoneForTask(10));
        EngineHost.Pause(true);
        Assert.True(EngineHost.RunUntil(() => Sent(Telemetry.Visa.Grade) == 1));

        EngineHost.DataPath = DataDir;   // a new run reads the flags back from disk
        Assert.True(SaveHandler.GetValue<bool>("TELEMETRY_VISA_" + Telemetry.Visa.Grade));
        Assert.True(SaveHandler.GetValue<bool>("TELEMETRY_FIRST_OPEN"));
    }
}
