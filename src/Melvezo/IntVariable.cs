using UnityEngine;

namespace Melvezo
{
    public class IntVariable : VariableBase<int>
    {
        /// <summary>
        /// Full int range as bounds, so any int is accepted unchanged.
        /// </summary>
        public IntVariable() : base(int.MinValue,0,int.MaxValue)
        {

        }
		public IntVariable(int newValue) : base(int.MinValue, newValue, int.MaxValue)
		{

		}
		public IntVariable(int min, int value, int max) : base(min, value, max)
		{

		}


	}
}
