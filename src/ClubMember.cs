/*
 * A member of a club as the server describes it, with the member's grade (a ClubConfig.Grade
 * value).
 */
public class ClubMember : ServerObject
{
    protected int gradeID;

    public int GradeID { get { return gradeID; } }
}
