// Stand-in for TextMesh Pro (TMPro): a text keeps its string and the settings put on it; nothing is
// drawn, the screen stand-in (ScreenCapture) reads the strings.
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { TopLeft, Center, MidlineLeft }
    public enum FontStyles { Normal, Bold }
    public enum TextWrappingModes { NoWrap, Normal }
    public enum TextOverflowModes { Overflow, Ellipsis }

    public abstract class TMP_Text : Graphic
    {
        public string text = "";
        public float fontSize = 36f;
        public TextAlignmentOptions alignment;
        public FontStyles fontStyle;
        public TextWrappingModes textWrappingMode;
        public TextOverflowModes overflowMode;
    }

    public class TextMeshProUGUI : TMP_Text { }
}
