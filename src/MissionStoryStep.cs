/*
 * One step of a weekly story: a mission with its role ("line", "secret", "bonus", or a chain
 * step), state, texts and progress.
 */
public class MissionStoryStep
{
    public int Id { get; set; }
    public string Role { get; set; }
    public bool Unlocked { get; set; }
    public bool Done { get; set; }
    public string Line { get; set; }
    public string Description { get; set; }
    public int Quantity { get; set; }
    public int Goal { get; set; }
    public int Points { get; set; }
    public string SecretPicture { get; set; }
}
