/*
 * The Breaking Point event: Current is the running event (null when none), whose State names its
 * phase, such as "invasion".
 */
public class BreakingPointMng
{
    public static BreakingPointMng Current { get; set; }

    public string State;
}
