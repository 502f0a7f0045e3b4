/* Stand-in for TextMesh Pro (namespace TMPro): the text components TextMeshProUGUI and
   TextMeshPro (both TMP_Text) keep the text they are given; TMP_InputField keeps its text. Nothing
   is laid out or drawn. */
using UnityEngine;

namespace TMPro
{
    public class TMP_Text : MonoBehaviour
    {
        public string text { get; set; } = string.Empty;
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text { }

    public class TMP_InputField : MonoBehaviour
    {
        public string text { get; set; } = string.Empty;
    }
}
