// Rich presence snapshot pushed to Discord.
public partial class DiscordPresence
{
    /// <summary>
    /// All fields are public and default to null or zero, and the operators below compare snapshots
    /// field by field.
    /// </summary>
    public string JoinInvitation;
    public string SpectateSecret;
    public string MatchSecret;
    public string AbilityText;

    /// <summary>
    /// Value equality over every field, with strings compared by content. Two references to one
    /// object, or two nulls, are equal; a null against a non-null is not.
    /// </summary>
    public static bool operator ==(DiscordPresence left, DiscordPresence right)
    {
        if (ReferenceEquals(left, right))
        {
            return true;
        }
        if (left is null || right is null)
        {
            return false;
        }

        // A field added to the class must also be added to this chain, or two snapshots that
        // differ only in it will compare equal.
        return left.Details == right.Details &&
               left.State == right.State &&
               left.LargeImageKey == right.LargeImageKey &&
               left.LargeImageText == right.LargeImageText &&
               left.SmallImageKey == right.SmallImageKey &&
               left.SmallImageText == right.SmallImageText &&
               left.StartTimestamp == right.StartTimestamp &&
               left.PartyId == right.PartyId &&
               left.PartySize == right.PartySize &&
               left.PartyMax == right.PartyMax &&
               left.JoinSecret == right.JoinSecret &&
               left.JoinInvitation == right.JoinInvitation &&
               left.SpectateSecret == right.SpectateSecret &&
               left.MatchSecret == right.MatchSecret &&
               left.AbilityText == right.AbilityText &&
               left.PlayLabel == right.PlayLabel &&
               left.PlayUrl == right.PlayUrl &&
               left.ServerLabel == right.ServerLabel &&
               left.ServerUrl == right.ServerUrl;

    }
    /// <summary>
    /// Defined as the negation of ==, so the two operators always agree.
    /// </summary>
    public static bool operator !=(DiscordPresence left, DiscordPresence right)
    {
        return !(left == right);
    }
}
