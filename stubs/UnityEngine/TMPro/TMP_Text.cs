// Stand-in for TextMesh Pro's TMP_Text, TextMeshProUGUI, TextMeshPro and TextAlignmentOptions: hold the text and settings;
// textInfo is rebuilt from the text (characters, visibility, one vertex quad per visible character); nothing is drawn.
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight,
        BaselineLeft, Baseline, BaselineRight, MidlineLeft, Midline, MidlineRight, CaplineLeft, Capline, CaplineRight
    }

    public class TMP_Text : Graphic
    {
        private string m_text = string.Empty;
        private TMP_TextInfo m_textInfo;

        public virtual string text
        {
            get { return m_text; }
            set { m_text = value; m_textInfo = null; }
        }

        public void SetText(string text) { this.text = text; }
        public void SetText(StringBuilder text) { this.text = text.ToString(); }

        public TextAlignmentOptions alignment { get; set; }
        public bool isRightToLeftText { get; set; }

        /// <summary>The layout of the current text, as after a mesh update.</summary>
        public TMP_TextInfo textInfo
        {
            get
            {
                if (m_textInfo == null)
                    ForceMeshUpdate();
                return m_textInfo;
            }
        }

        /// <summary>Rich-text tags are markup, not characters; whitespace is not visible; each visible character gets four vertices.</summary>
        public void ForceMeshUpdate()
        {
            List<TMP_CharacterInfo> chars = new List<TMP_CharacterInfo>();
            string s = m_text ?? string.Empty;
            int visible = 0;
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '<')
                {
                    int end = s.IndexOf('>', i + 1);
                    if (end > i + 1)
                    {
                        i = end;
                        continue;
                    }
                }
                bool isVisible = !char.IsWhiteSpace(s[i]);
                chars.Add(new TMP_CharacterInfo { character = s[i], isVisible = isVisible, vertexIndex = visible * 4 });
                if (isVisible)
                    visible++;
            }
            TMP_MeshInfo mesh = new TMP_MeshInfo { mesh = new Mesh(), vertices = new Vector3[visible * 4], colors32 = new Color32[visible * 4] };
            m_textInfo = new TMP_TextInfo
            {
                characterCount = chars.Count,
                characterInfo = chars.ToArray(),
                meshInfo = new[] { mesh },
                materialCount = 1,
            };
        }

        public virtual void ClearMesh() { }
        public virtual void UpdateGeometry(Mesh mesh, int index) { }
        public virtual void UpdateVertexData() { }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text { }
}
