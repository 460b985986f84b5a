using UnityEngine;

namespace Melvezo
{
    public class FloatVariable : VariableBase<float>
    {
        /// <summary>
        /// float.MinValue is the most negative finite float, not the smallest positive one. This
        /// spans every finite value.
        /// </summary>
        public FloatVariable() : base(float.MinValue, 0,float.MaxValue)
        {

        }
        public FloatVariable(float newValue) : base(float.MinValue, newValue, float.MaxValue)
        {

        }
        public FloatVariable(float min, float value, float max) : base(min, value, max)
        {

        }
    }
}
