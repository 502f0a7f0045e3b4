/*
 * Holds club membership grades, the string keys of club rights, and helpers that tell real members
 * apart from applicants and invitees and that label a pending membership.
 */
using UnityEngine;


public class ClubConfig
{
    public enum Grade
    {
        PENDING=0, //GUI terminology "Applicant"
        INVITED=1, //GUI terminology "Invited"
        NOVICE=2,
        VETERAN=3,
        ADMIN=4,
        FOUNDER=5,
    }

    public const string RIGHT_RECRUITMENT = "recruitment";
    public const string RIGHT_EDIT = "edit";
    public const string RIGHT_SEND_MESSAGES = "send_messages";
    public const string RIGHT_BONUSES = "bonuses";
    public const string RIGHT_PROMOTE_DEMOTE = "promote_demote";
    public const string RIGHT_INVITE_PLAYERS = "invite_players";
    public const string RIGHT_KICK = "kick";
    public const string RIGHT_ACCEPT_MEMBERS = "accept_members";
    public const string RIGHT_MANAGE_WAR = "guild_wars";

    /// <summary>
    /// Real membership means GradeID above 1, so NOVICE (2) and higher qualify while PENDING (0)
    /// and INVITED (1) do not; member must not be null, because only the Club overload checks for null.
    /// </summary>
    public static bool IsRealClubMember(ClubMember member)
    {
        return member.GradeID >1;
    }

    public static bool IsRealClubMember(Club club)
    {
        return club != null && club.GradeID > 1;
    }

    /// <summary>
    /// Returns null for a null club and for any grade other than INVITED or PENDING, so a label
    /// comes back only while membership is pending.
    /// </summary>
    public static string GetPendingMembershipLabel(Club club)
    {
        if (club == null)
            return null;
        if (club.GradeID == (int)Grade.INVITED)
            return T._("Invitation pending");
        if (club.GradeID == (int)Grade.PENDING)
            return T._("Application pending");
        return null;
    }
}
