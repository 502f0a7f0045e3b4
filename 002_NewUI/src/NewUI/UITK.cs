/*
 * The UI Toolkit builder helpers shared by the NewUI views. This part holds the colour helper
 * that the Fury KO paints with.
 */
using UnityEngine;

namespace NewUI
{
    public static class UITK
    {
        /// <summary>The colour c with its alpha set to a.</summary>
        public static Color Alpha(Color c, float a)
        {
            c.a = a;
            return c;
        }
    }
}
