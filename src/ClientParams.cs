/*
 * The client parameters of the "general.config" reply: when the next daily refresh is due.
 */
public class ClientParams
{
    public long TimestampNextDailyRefresh { get; private set; }

    public ClientParams(Data data)
    {
        TimestampNextDailyRefresh = data.Get<long>("timestampNextDailyRefresh");
    }
}
