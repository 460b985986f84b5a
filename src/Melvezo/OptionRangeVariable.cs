using System;
using UnityEngine;

namespace Melvezo
{
    public class OptionRangeVariable<T> where T : IComparable<T>
    {
        /// <summary>
        /// Current value, kept between MinValue and MaxValue by the Value setter. The constructor
        /// stores its value without clamping.
        /// </summary>
        T rawValue;
        public T MinValue;
        public T MaxValue;


        public OptionRangeVariable(T min, T value, T max)
        {
            MinValue = min;
            rawValue = value;
            MaxValue = max;
        }

        /// <summary>
        /// Raised with (old, new) only when clamping leaves a value different from the current one.
        /// </summary>
        public event Action<T, T> ValueChanged;
        public T Value {
            get
            {
                return rawValue;
            }
            set
            {
                // With bounds 0..10, setting 15 stores 10 and raises (old, 10). Setting 10 again
                // raises nothing.
                var clampedValue = Clamp(value);
                if (!rawValue.Equals(clampedValue))
                {
                    var oldValue = rawValue;
                    rawValue = clampedValue;
                    ValueChanged?.Invoke(oldValue, rawValue);
                }
            }
        }

        /// <summary>
        /// Returns MinValue for anything at or below it and MaxValue for anything at or above it.
        /// </summary>
        public T Clamp(T value)
        {
            if (MinValue.CompareTo(value) >= 0) return MinValue;
            if (value.CompareTo(MaxValue) >= 0) return MaxValue;
            return value;
        }

		public static implicit operator T(OptionRangeVariable<T> option)
		{
			return option.rawValue;
		}
        
    }
}
