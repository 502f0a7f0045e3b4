/*
 * One weekly story and its steps, in the server's order. Done and Counted are computed from the
 * steps: the done steps, and the steps that are not bonus ones.
 */
using System.Collections.Generic;
using System.Linq;

public class MissionStory
{
    public int Id { get; set; }
    public string Week { get; set; }
    public int Date { get; set; }
    public bool IsStory { get; set; }
    public List<MissionStoryStep> Steps { get; } = new List<MissionStoryStep>();

    public int Done { get { return Steps.Count(s => s.Done); } }
    public int Counted { get { return Steps.Count(s => s.Role != "bonus"); } }
}
