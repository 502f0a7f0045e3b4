/*
 * Keeps the enabled parallax objects and, each frame, hands them the pointer's horizontal
 * position, from -1 at the left edge of the screen to 1 at the right. It creates itself on first
 * use, so it exists whenever a parallax object is enabled.
 */
using System.Collections.Generic;
using UnityEngine;

public class ParallaxMng : MonoBehaviour
{
    static ParallaxMng instance;

    public static ParallaxMng Instance
    {
        get
        {
            if (instance == null) instance = new GameObject("ParallaxMng").AddComponent<ParallaxMng>();
            return instance;
        }
    }

    readonly List<ParallaxObject> parallaxObjects = new List<ParallaxObject>();

    public void AddParallaxObject(ParallaxObject o)
    {
        if (!parallaxObjects.Contains(o)) parallaxObjects.Add(o);
    }

    public void RemoveParallaxObject(ParallaxObject o)
    {
        parallaxObjects.Remove(o);
    }

    void Update()
    {
        float posX = Screen.width > 0 ? Input.mousePosition.x / Screen.width * 2f - 1f : 0f;
        foreach (ParallaxObject o in parallaxObjects.ToArray())
            o.Refresh(posX);
    }
}
