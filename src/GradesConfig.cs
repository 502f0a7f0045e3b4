/*
 * Maps a grade name, matched without regard to case, to a next-grade percentage, e.g. "Hero" gives
 * 20; unlisted names give 100, and a null name throws.
 */
using UnityEngine;

public class GradesConfig : MonoBehaviour
{
    public static int GetNextGradePercent(string grade)
    {
        switch (grade.ToLowerInvariant())
        {
            case "novice": return 2;
            case "senior": return 5;
            case "veteran": return 10;
            case "hero": return 20;
            case "master": return 30;
            case "guru": return 50;
            case "imperator": return 70;
            case "titan": return 85;
            default: return 100;
        }
    }
}
