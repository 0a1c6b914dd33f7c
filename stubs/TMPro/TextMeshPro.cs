// Stand-in for TextMeshPro (not available here): a text component that keeps its text; nothing is
// drawn.
using UnityEngine;

namespace TMPro {

    public class TextMeshPro : MonoBehaviour {
        public string text { get; set; } = "";

        public void SetText(string sourceText) {
            text = sourceText;
        }
    }
}
