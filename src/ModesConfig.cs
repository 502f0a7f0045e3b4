/// <summary>
/// Maps game-mode ids to display names, code names and descriptions, and maps EFC league numbers to
/// league names. Most mode ids are static fields whose values depend on ServerConfig.IsDevBuild().
/// Each lookup therefore compares against the ids of the running build in a fixed order and returns
/// the first match. Daily-box ids, the league count and a rift deck format value are plain
/// constants. Name and description lookups pass their text through T._ or T._TAG, while code names
/// are plain strings.
/// </summary>
public class ModesConfig
{
    public const int RIFT_DECK_FORMAT = -99;

    /// <summary>
    /// Daily-box ids are a separate numbering from mode ids: DAILY_BOX_TOURNEY is 3, while TOURNEY
    /// is 10 or 13 and 3 is the EFC mode id.
    /// </summary>
    public const int DAILY_BOX_RIFT = 1;
    public const int DAILY_BOX_FREE_FIGHT = 2;
    public const int DAILY_BOX_TOURNEY = 3;
    public const int DAILY_BOX_EFC = 4;
    public const int DAILY_BOX_SURVIVOR = 5;
    public const int DAILY_BOX_TRAINING = 6;
    public const int NB_DAILY_BOXES = 5;

    /// <summary>
    /// Compares modeID with each field in turn. For example, 10 gives "Tourney" in a release build,
    /// where TOURNEY is 10, but "Unknown" in a dev build, where TOURNEY is 13 and no other mode is
    /// 10.
    /// </summary>
    public static string GetModeName(int modeID)
    {
        if (modeID == FREE_FIGHT) return T._("Free Fight");
        if (modeID == TRAINING) return T._("Training");
        if (modeID == EFC) return T._("EFC");
        if (modeID == SURVIVOR) return T._("Survivor");
        if (modeID == EVENTS) return T._("Events");
        if (modeID == TUTORIAL) return T._("Dojo");
        if (modeID == TOURNEY) return T._("Tourney");
        if (modeID == COLISEUM) return T._("Coliseum");
        if (modeID == RIFT) return T._("The Rift");
        if (modeID == TEAM_DRAFT) return T._("Team Draft");
        if (modeID == GRINDHOUSE) return T._("The Grindhouse");
        return T._("Unknown");
    }

    /// <summary>
    /// Follows the same order as GetModeName: EFC gives "elo" and RIFT gives "therift". An
    /// unmatched id returns "Unknown" as is, not through T._.
    /// </summary>
    public static string GetModeCodeName(int modeID)
    {
        if (modeID == FREE_FIGHT) return "freefight";
        if (modeID == TRAINING) return "training";
        if (modeID == EFC) return "elo";
        if (modeID == SURVIVOR) return "survivor";
        if (modeID == EVENTS) return "events";
        if (modeID == TUTORIAL) return "tutorial";
        if (modeID == TOURNEY) return "tourney";
        if (modeID == COLISEUM) return "coliseum";
        if (modeID == RIFT) return "therift";
        if (modeID == TEAM_DRAFT) return "teamdraft";
        if (modeID == GRINDHOUSE) return "grindhouse";
        return "Unknown";
    }

    /// <summary>
    /// These initializers run once, before the type's first static field is read, so IsDevBuild()
    /// is read once. The six ids here are equal in both builds, while TOURNEY, COLISEUM and
    /// TEAM_DRAFT differ (dev/release: 13/10, 14/12, 22/20).
    /// </summary>
    public static int FREE_FIGHT = ServerConfig.IsDevBuild() ? 1 : 1;
    public static int TUTORIAL = ServerConfig.IsDevBuild() ? 6 : 6;
    public static int TRAINING = ServerConfig.IsDevBuild() ? 2 : 2;
    public static int EFC = ServerConfig.IsDevBuild() ? 3 : 3;
    public static int SURVIVOR = ServerConfig.IsDevBuild() ? 4 : 4;
    public static int EVENTS = ServerConfig.IsDevBuild() ? 5 : 5;
    public static int TOURNEY = ServerConfig.IsDevBuild() ? 13 : 10;
    public static int COLISEUM = ServerConfig.IsDevBuild() ? 14 : 12;

    public static int TEAM_DRAFT = ServerConfig.IsDevBuild() ? 22: 20;

    /// <summary>
    /// GRINDHOUSE and RIFT take one value in every build.
    /// </summary>
    public static int GRINDHOUSE = 50;
    public static int RIFT = 99;

    /// <summary>
    /// SLOT matches none of the mode lookups in this class, so for 100 they give "Unknown" or an
    /// empty description.
    /// </summary>
    public static int SLOT = 100;

    /// <summary>
    /// League 0 and any number outside 1 to 6, negatives included, give "No rank" through T._;
    /// leagues 1 to 6 return plain literals.
    /// </summary>
    public static string GetEFCLeagueName(int league)
    {
        switch (league)
        {
            case 0: return T._("No rank");
            case 1: return "Dark corners";
            case 2: return "Chocomuscle ring";
            case 3: return "Danger zone";
            case 4: return "EFC Tower";
            case 5: return "Polit arena";
            case 6: return "Z palace";
        }
        return T._("No rank");
    }

    /// <summary>
    /// Counts leagues 1 to 6; league 0, "No rank", is not included.
    /// </summary>
    public static int NB_LEAGUES = 6;

    /// <summary>
    /// The long id is compared with the int fields after widening, so 99 matches RIFT. COLISEUM,
    /// TEAM_DRAFT, SLOT and any unknown id skip every branch and get an empty string.
    /// </summary>
    public static string GetModeDescription(long id)
    {
        if (id == RIFT)
        {
            return T._TAG("Go explore the infinite alleys of Clint City!\nEach station of this capricious metro will transport you to a different and unpredictable environment.\n\nYou will participate in 7-card battles against 7, choosing from 6 factions with their respective bonuses (Guardians, Urbans, Activists, Psychos, Supernaturals, Technophiles) and Leaders to boost your team: it's another way to play Urban Rivals without being too unfamiliar with the gameplay.\n\nYour goal, if you accept it, is to go as far as possible with what you have in your card collection, pushing back the enemies you will encounter at each station.\n\nYou can defeat them by upgrading during the fights, but don't forget to take rewards from time to time!");
        }
        if (id == TUTORIAL)
        {
            return T._TAG("Dojo / Solo PVE / No deck required / In this tutorial mode, learn to play step by step by discovering all the game mechanics! A reward after each completed tutorial.");
        }
        if (id == TRAINING)
        {
            return T._TAG("Training / Solo PVE / Free deck, 8+ cards / Advance your chill missions in peace against the Punchingbot AI and earn more XP to level up your characters!");
        }
        if (id == TOURNEY)
        {
            return T._TAG("Tourney / Ranked PVP / 25* depending on the time, 8+ cards without duplicates, with a banlist / In this thrilling speedrun mode, play for an hour to amass as many points as possible. Points are earned by playing quickly, winning rounds, and having fewer stars than your opponent. The more risks you take, the more you'll win! Will you be fast enough? Ranking rewards at the end of each tournament + bi-monthly special missions.");
        }
        if (id == EFC)
        {
            return T._TAG("EFC / Ranked PVP / 25*, 8 cards without duplicates, with a banlist / The most respected competition in Clint City. For two weeks, the best players compete in the most strategic format. The ELO points ranking is updated after every match. Will you reach the highest tier, the Z Palace, among the top 5% of players? Weekend and season-end rewards + bi-monthly special missions.");
        }
        if (id == SURVIVOR)
        {
            return T._TAG("Survivor / Ranked PVP / Free deck, 10+ cards without duplicates / Ready to sweat? No room for error in Survivor, the mode where you need to achieve the longest winning streak possible, facing off against the best cards in the game. Losing or not playing for 12 hours resets your win counter to 0. How far can you go? Ranking rewards every day, every week, and every month + bi-monthly special missions.");
        }
        if (id == FREE_FIGHT)
        {
            return T._TAG("Free Fight / PVP / Free deck, 8+ cards without duplicates / Beware, in Free Fight, anything goes! Face off against other players in bloody battles and win matches to advance your match and KO missions!");
        }
        if (id == GRINDHOUSE)
        {
            return T._TAG("The Grindhouse / Ranked PVP / 8 cards without duplicates, with boosted characters / The room for earning battle points, the ones that raise your level. Quick Battle only: if no opponent shows up after 30 seconds, a bot fights you. Each battle earns you 45 battle points for a win, 30 for a draw and 15 for a defeat, plus the points of the rounds played. Boosted characters multiply them.");
        }
        if (id == EVENTS)
        {
            return T._TAG("Event / Custom PVP / Variable format / Discover the events created by the community! Leagues, championships, narrative events... There's something for everyone, with varied rewards and formats.");
        }

        return "";
    }
}
