// Stand-in for the UnityEngine.UI layout and scroll components: hold their settings; layout is not computed.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding { get; set; } = new RectOffset();
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Axis { Horizontal = 0, Vertical = 1 }

        private int m_ConstraintCount = 2;

        public Vector2 cellSize { get; set; } = new Vector2(100, 100);
        public Axis startAxis { get; set; }
        /// <summary>At least 1.</summary>
        public int constraintCount { get { return m_ConstraintCount; } set { m_ConstraintCount = System.Math.Max(1, value); } }
    }

    public class AspectRatioFitter : UIBehaviour
    {
        public float aspectRatio { get; set; } = 1f;
    }

    public class ScrollRect : UIBehaviour
    {
        public RectTransform viewport { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public float verticalNormalizedPosition { get; set; }
    }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// Does nothing; Unity recomputes the layout under layoutRoot at once.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}
