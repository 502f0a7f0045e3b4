/*
 * A clan as a fight shows it: its code name, which names its logo in Resources (Clans/<code name>).
 * Default is the clan shown where no fight has named one (the finisher previews).
 */
using UnityEngine;

public class Clan
{
    public static readonly Clan Default = new Clan("default");

    public readonly string Codename;

    public Clan(string codename)
    {
        Codename = codename;
    }

    public Sprite Logo => Resources.Load<Sprite>("Clans/" + Codename);
}
