// Stand-in for TextMeshPro's text component, as the game's HUD uses it.
namespace TMPro;

public class TMP_Text : UnityEngine.MonoBehaviour
{
    /// <summary>
    /// Only stores the string; nothing is drawn.
    /// </summary>
    public string text { get; set; }
}
