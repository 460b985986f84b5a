using UnityEngine;

namespace Melvezo
{
	/// <summary>
	/// 핸들러 헬퍼
	/// </summary>
	public class HandlerH
	{
		/// <summary>
		/// UIEventListener의 OnClick 이벤트 핸들러를 등록 합니다.
		/// </summary>
		/// <param name="handler"></param>
		/// <param name="obj"></param>
		public static void OnClick(UIEventListener.VoidDelegate handler, GameObject obj)
		{
			// Each call adds the handler again, so calling twice makes one click run it twice.
			var comp = obj.GetComponent<UIEventListener>();
			if (comp == null)
			{
				// A missing listener is only logged, so the caller gets no signal that the handler
				// was not hooked.
				Debug.LogError("HandlerH: Can't find the UIEventListener(" + obj.name + ")");
                return;
			}

			comp.onClick += handler;
		}

        public static void OnClick(UIEventListener.VoidDelegate handler, string parentPath, string childPath, bool bActiveOnly = false )
        {
            // With bActiveOnly set, an inactive object is treated as not found and reaches the
            // error log.
            var comp = GameObjectEx.FindComponent<UIEventListener>(parentPath, childPath, bActiveOnly);
			if (comp == null)
			{
				Debug.LogError("HandlerH: Can't find the UIEventListener(" + parentPath + " / " + childPath + ")");
                return;
			}

            comp.onClick += handler;
        }

		/// <summary>
		/// UIELayer의 OnEnabled 이벤트 핸들러를 등록 합니다.
		/// </summary>
		/// <param name="handler"></param>
		/// <param name="parentPath"></param>
		/// <param name="childPath"></param>
		/// <param name="bActiveOnly"></param>
		public static void OnEnabled(UIELayer.EnableDelegate handler, string parentPath, string childPath, bool bActiveOnly = false)
		{
			var comp = GameObjectEx.FindComponent<UIELayer>(parentPath, childPath, bActiveOnly);
			if (comp == null)
			{
				Debug.LogError("HandlerH: Can't find the UIELayer(" + parentPath + " / " + childPath + ")");
				return;
			}

			// Handlers accumulate; nothing here removes them.
			comp.EnableDlgt += handler;
		}
	}
}
