/*
 * The current mission season: its texts, banner, end time and level counts.
 */
public class MissionSeason : ServerObject
{
    public string Title;
    public string BannerURL;
    public string Description;
    public int EndTimestamp;
    public int MaxLevel;
    public int MaxFreeLevel;

    public MissionSeason(Data data)
    {
        SetData(data);
    }
}
