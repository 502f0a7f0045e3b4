/*
 * Loads a picture by URL into a UGUI Image through TextureAPI, then calls done. TextureAPI calls
 * nothing when a download fails, so done also comes after a time limit without an answer, and
 * comes once.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public static class ImageAPI
{
    const float GiveUpSeconds = 15f;

    public static void LoadImage(GameObject caller, string url, Image target, Action done)
    {
        bool finished = false;
        void Finish()
        {
            if (finished) return;
            finished = true;
            done?.Invoke();
        }
        TextureAPI.LoadTexture(caller, url, tex =>
        {
            if (target != null && tex is Texture2D t)
                target.sprite = Sprite.Create(t, new Rect(0f, 0f, t.width, t.height), new Vector2(0.5f, 0.5f));
            Finish();
        });
        Coroutines.FreeStart(GiveUp(Finish));
    }

    static IEnumerator GiveUp(Action finish)
    {
        yield return new WaitForSecondsRealtime(GiveUpSeconds);
        finish();
    }
}
