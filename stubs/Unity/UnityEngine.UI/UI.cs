/* Stand-in for UnityEngine.UI (uGUI): Image, a component that keeps the sprite and colour it would
   draw and can be enabled and disabled, and InputField, which keeps its text. Nothing is drawn. */
namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class InputField : MonoBehaviour
    {
        public string text { get; set; } = string.Empty;
    }
}
