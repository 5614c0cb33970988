// Stand-in for TextMeshPro: text components that keep their text and colour; the preferred size
// that a ContentSizeFitter reads is estimated from the text (rich-text tags left out).
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

namespace TMPro
{
    public class TMP_Text : MonoBehaviour
    {
        public string text = "";
        public Color color = Color.white;

        public void SetText(string value) { text = value; }

        internal Vector2 PreferredSize
        {
            get
            {
                string[] lines = Regex.Replace(text ?? "", "<[^>]*>", "").Split('\n');
                return new Vector2(lines.Max(l => l.Length) * 0.5f, lines.Length * 1.2f);
            }
        }

        void Update()
        {
            var fitter = GetComponent<UnityEngine.UI.ContentSizeFitter>();
            var rect = transform as RectTransform;
            if (fitter == null || rect == null) return;
            Vector2 size = PreferredSize;
            if (fitter.horizontalFit == UnityEngine.UI.ContentSizeFitter.FitMode.PreferredSize) rect.sizeDelta.x = size.x;
            if (fitter.verticalFit == UnityEngine.UI.ContentSizeFitter.FitMode.PreferredSize) rect.sizeDelta.y = size.y;
        }
    }

    public class TextMeshPro : TMP_Text { }
    public class TextMeshProUGUI : TMP_Text { }
}
