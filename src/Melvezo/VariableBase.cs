using UnityEngine;

namespace Melvezo
{
    /// <summary>
    /// Non-generic type with no members.
    /// </summary>
    public class VariableBase
    {
    }

    /// <summary>
    /// An option value kept between a minimum and a maximum; reads as its value.
    /// </summary>
    public class VariableBase<T> : VariableBase where T : System.IComparable
    {
        protected T rawValue;
        public T MinValue;
        public T MaxValue;

        public VariableBase()
        {
        }

        public VariableBase(T min, T value, T max)
        {
            MinValue = min;
            rawValue = value;
            MaxValue = max;
        }

        public T RawValue
        {
            get { return rawValue; }
            set { rawValue = Clamp(value); }
        }

        public virtual T Clamp(T value)
        {
            if (value.CompareTo(MinValue) < 0) return MinValue;
            if (value.CompareTo(MaxValue) > 0) return MaxValue;
            return value;
        }

        public static implicit operator T(VariableBase<T> variable)
        {
            return variable.rawValue;
        }
    }
}
