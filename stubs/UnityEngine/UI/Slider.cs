// Stand-in for UnityEngine.UI.Slider: value kept within min/max (rounded with wholeNumbers); a change invokes onValueChanged.
// Left/Right step a horizontal slider's value (by a tenth of its range, or by one with whole numbers; RightToLeft reversed);
// Up/Down, and any move on a vertical slider, navigate as the base does.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Slider : Selectable
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }

        [System.Serializable]
        public class SliderEvent : UnityEvent<float> { }

        private float m_Value;
        private float m_MinValue;
        private float m_MaxValue = 1f;
        private bool m_WholeNumbers;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        public Direction direction { get; set; }
        public RectTransform fillRect { get; set; }

        public float minValue { get { return m_MinValue; } set { m_MinValue = value; Set(m_Value); } }
        public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; Set(m_Value); } }
        public bool wholeNumbers { get { return m_WholeNumbers; } set { m_WholeNumbers = value; Set(m_Value); } }
        public virtual float value { get { return m_Value; } set { Set(value); } }

        public override void OnMove(AxisEventData eventData)
        {
            bool horizontal = direction == Direction.LeftToRight || direction == Direction.RightToLeft;
            int sign = eventData.moveDir == MoveDirection.Right ? 1 : eventData.moveDir == MoveDirection.Left ? -1 : 0;
            if (!horizontal || sign == 0)
            {
                base.OnMove(eventData);
                return;
            }
            float step = m_WholeNumbers ? 1f : (m_MaxValue - m_MinValue) / 10f;
            Set(m_Value + (direction == Direction.RightToLeft ? -sign : sign) * step);
        }

        void Set(float input)
        {
            float v = System.Math.Clamp(input, m_MinValue, m_MaxValue);
            if (m_WholeNumbers)
                v = System.MathF.Round(v);
            if (v == m_Value)
                return;
            m_Value = v;
            onValueChanged.Invoke(v);
        }
    }
}
