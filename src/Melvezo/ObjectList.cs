using UnityEngine;
using System.Collections.Generic;

namespace Melvezo
{
	// Repository에 이름으로 한꺼번에 등록되는 리소스 목록
	public class ObjectList : ScriptableObject
	{
		public List<Object> list = new List<Object>();
	}
}
