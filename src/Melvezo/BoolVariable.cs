using UnityEngine;

namespace Melvezo
{
    public class BoolVariable : VariableBase<bool>
    {
        /// <summary>
        /// Bounds false..true cover every bool, so clamping never changes a value.
        /// </summary>
        public BoolVariable() : base(false,false,true)
        {

        }

        public BoolVariable(bool newValue) : base(false, newValue, true)
        {

        }

		public bool Toggle()
		{
			rawValue = !rawValue;
			return rawValue;
		}
	}
}
