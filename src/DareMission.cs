/*
 * Another player's progress on one mission, as a dare shows it.
 */
public class DareMission : ServerObject
{
    public int IDMission;
    public int Quantity;

    public DareMission(Data data)
    {
        SetData(data);
    }
}
