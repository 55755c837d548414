// Stand-in for the TextMesh Pro plug-in (TMPro): text components that hold their text.
namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.UI.MaskableGraphic
    {
        public string text = "";
    }
}
