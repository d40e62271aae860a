// Stand-in for TextMeshPro (TMPro): text widgets that hold their text; nothing is drawn.
using UnityEngine;

namespace TMPro
{
    public class TextMeshProUGUI : Behaviour
    {
        public string text { get; set; } = "";
    }

    public class TMP_InputField : Behaviour
    {
        public string text { get; set; } = "";
    }
}
