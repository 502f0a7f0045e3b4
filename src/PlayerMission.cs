/*
 * The player's progress on one mission: the mission definition, the progress, whether it is
 * done, the prize lines and the prizes themselves.
 */
using System.Collections.Generic;

public class PlayerMission : ServerObject
{
    public bool IsDone;
    public int Quantity;
    public List<string> PrizesDescription;
    public List<Reward> MissionPrizes;
    private Mission mission;

    public Mission Mission { get { return mission; } }

    public PlayerMission(Data data)
    {
        SetData(data);
    }

    protected override void SetSpecificData(string key, object value)
    {
        if (key.Equals("mission", System.StringComparison.OrdinalIgnoreCase)) mission = value == null ? null : new Mission(new Data(value));
        else if (key.Equals("prizesDescription", System.StringComparison.OrdinalIgnoreCase)) PrizesDescription = (value as List<object>)?.ConvertAll(p => p?.ToString());
        else if (key.Equals("missionPrizes", System.StringComparison.OrdinalIgnoreCase)) MissionPrizes = (value as List<object>)?.ConvertAll(p => new Reward(new Data(p)));
        else base.SetSpecificData(key, value);
    }
}
