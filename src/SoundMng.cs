/*
 * The game's music: PlayMusic picks a track whose name matches the pattern ("music_home_*", where
 * * stands for any text) and plays it; a matching track that is already playing goes on.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

public class SoundMng
{
    static readonly string[] Tracks = { "music_home_1", "music_home_2", "music_fight_1", "music_rift_1" };

    static SoundMng instance;
    public static SoundMng Instance => instance ?? (instance = new SoundMng());

    string playing;

    public void PlayMusic(string pattern, bool loop)
    {
        var rx = new Regex("^" + Regex.Escape(pattern).Replace("\\*", ".*") + "$");
        if (playing != null && rx.IsMatch(playing)) return;
        string[] matching = Tracks.Where(t => rx.IsMatch(t)).ToArray();
        if (matching.Length == 0) return;
        playing = matching[Random.Range(0, matching.Length)];
        Debug.Log("Music: " + playing + (loop ? " (loop)" : ""));
    }
}
