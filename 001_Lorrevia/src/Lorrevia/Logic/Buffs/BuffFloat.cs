/*
 * Pairs a buff type with its value for BuffedFloat; both can be changed, but a change only shows
 * once the owning BuffedFloat recomputes.
 */
namespace Lorrevia.Logic.Buffs {
    public class BuffFloat {

        private BuffTypes buffType;
        private float value;

        public BuffFloat(BuffTypes buffType, float value) {
            this.buffType = buffType;
            this.value = value;
        }

        public BuffTypes BuffType {
            get { return buffType; }
            set { buffType = value; }
        }

        public float Value {
            get { return value; }
            set { this.value = value; }
        }
    }
}
