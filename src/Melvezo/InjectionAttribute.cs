using UnityEngine;
using System;

namespace Melvezo
{
	// 인잭션용 속성
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class InjectionAttribute : System.Attribute
	{
		/// <summary>
		/// Marks a field or property as an injection target.
		/// </summary>
		public InjectionAttribute() {

		}
	}
}
