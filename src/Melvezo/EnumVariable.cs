using System;
using UnityEngine;

namespace Melvezo
{
    public class EnumVariable<T> : VariableBase<T> where T : IComparable
    {
		public EnumVariable() : base() { }
		public EnumVariable(T newValue) : base() { RawValue = newValue; }

        public Type EnumType()
        {
            return typeof(T);
        }

        /// <summary>
        /// Enum members have no useful ordering, so bounds are ignored and any value is kept.
        /// </summary>
        public override T Clamp(T value)
        {
            return value;
        }

    }
}
