/* Stand-in for UnityEngine's scene rendering components and enums: Camera (Camera.main is the
   first live, active and enabled Camera, or null), Canvas (its world camera), Font, and the
   FontStyle and ScaleMode enums. Nothing is drawn. */
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                foreach (var c in FindObjectsOfType<Camera>(false))
                    if (c.isActiveAndEnabled) return c;
                return null;
            }
        }
    }

    public class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }
    }

    public class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
    }

    public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }

    public enum ScaleMode { StretchToFill = 0, ScaleAndCrop = 1, ScaleToFit = 2 }
}
