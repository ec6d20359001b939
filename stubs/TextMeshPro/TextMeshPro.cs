// Stand-in for TMPro (TextMesh Pro): text components holding their string and colour (via Graphic).
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = string.Empty;

        public virtual string text
        {
            get { return m_text; }
            set { m_text = value ?? string.Empty; }
        }
    }

    /// <summary>Text in the 3D world (a mesh renderer in Unity).</summary>
    public class TextMeshPro : TMP_Text { }
}
