/*
 * A club as the server describes it, with the player's grade in it (a ClubConfig.Grade value).
 */
public class Club : ServerObject
{
    protected int gradeID;

    public int GradeID { get { return gradeID; } }
}
