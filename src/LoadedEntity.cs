/*
 * Runs a set of optional setup steps once, in Awake, in a fixed order: log, disable children,
 * activate listed objects, move this object or its children under a found target, then dispatch a
 * Loaded message carrying this GameObject. Because children are disabled before objList is
 * activated, an object that is both a child and listed ends up active. Start can then destroy the
 * object, which happens only after the Loaded message has gone out from Awake.
 */
using UnityEngine;
using System.Collections.Generic;
using Melvezo;


public class LoadedEntity : MonoBehaviour // 월드에서 최초로 생겨나는 아이들에게 달릴 컴포넌트.
{
	#region Public Fields

	/// <summary>
	/// Name the Loaded message is dispatched under; when null or empty the GameObject's own name is
	/// used instead.
	/// </summary>
	public string	msg = null;
	public bool		destroyAfterMessage = false;
	public bool		disableChildrenWhenAwake = false;

	public bool		attach = false;
	/// <summary>
	/// FindTarget picks one lookup by the first non-empty of attachToName, attachToTag,
	/// attachToObjid, in that order.
	/// </summary>
	public string	attachToName = null;
	public string	attachToTag = null;
	public string	attachToObjid = null;
	
	/// <summary>
	/// Moves this object's children to the target instead of this object itself; refused when
	/// attach is also set.
	/// </summary>
	public bool		handOverChildren = false;
	public bool		debugLog = false;
	
	public bool		activate = false;
	public List<GameObject>		objList = new List<GameObject>();
	
	public class Loaded : MessageBase
	{
		public GameObject					newObj;
	}
	public bool loadedMessage = true;
	void Awake()
	{
		Process_DebugLog();
		Process_DisableChildren();
		Process_Activate();
		Process_Attach();
		Process_HandOverChildren();
		Process_LoadedEvent();
	}
		
	void Start()
	{
		if (destroyAfterMessage)
			Destroy(gameObject);
	}
	#endregion Public Fields

	#region Private Methods

	void Process_DebugLog()
	{
		if (!debugLog)
			return;

		Debug.Log("LoadedEntity.Awake(): " + transform.GetFullName());
	}

	void Process_LoadedEvent()
	{
		if (!loadedMessage)
			return;

		// message를 보낸다
		Loaded loaded = new Loaded { newObj = gameObject };
		string msgName = msg.IsNullOrEmpty() ? name : msg;
		GameSystem.Dispatch(loaded, msgName, this);
	}
	
	void Process_DisableChildren()
	{
		if (!disableChildrenWhenAwake)
			return;
	
		// Process_DisableChildren only changes active state, so childCount stays fixed and a
		// forward loop visits every child.
		var transform = this.transform;
		for (var i = 0; i < transform.childCount; ++i)
		{
			Transform child = transform.GetChild(i);
			child.gameObject.SetActive(false);
		}
	}
	void Process_Activate()
	{
		if (!activate)
			return;
		
		for (int i = 0; i < objList.Count; ++i)
			objList[i].SetActive(true);
	}
	void Process_Attach()
	{
		if (!attach)
			return;
		
		GameObject targetObj = FindTarget();
		if (targetObj != null)
			targetObj.transform.AttachChild(transform, false);
		else
			Debug.LogError("LoadedEntity.Process_Attach(): " + attachToName + " / " + attachToTag + "/" + attachToObjid);
	}
		
	void Process_HandOverChildren()
	{
		if (!handOverChildren)
			return;
		
		// After Process_Attach has run, this object already sits under the target, so both flags
		// together are rejected before anything moves.
		if (attach)
		{
			Debug.LogError("LoadedEntity.Process_HandOverChildren(): Attach & HandOver shouldn't be true simultaneously");
			return;
		}
		
		GameObject targetObj = FindTarget();
		if (targetObj != null)
		{
			Transform dstTransform = targetObj.transform;
			Transform srcTransform = transform;
			var srcTransChildCount = srcTransform.childCount;
			// Walks from the last index down, so that each child leaving this transform as it is
			// reparented does not shift the indices still to be visited.
			for (var i = srcTransChildCount - 1; i >= 0; --i)
			{
				Transform childTransform = srcTransform.GetChild(i);
				dstTransform.AttachChild(childTransform, false);
			}
		}
		else
			Debug.LogError("LoadedEntity.Process_HandOverChildren(): " + attachToName + " / " + attachToTag + "/" + attachToObjid);
	}
	
	/// <summary>
	/// Returns null when all three keys are null or empty, which both callers report as an error.
	/// </summary>
	GameObject FindTarget()
	{
		if (!attachToName.IsNullOrEmpty())
			return GameObjectEx.Find(attachToName, attachToTag, attachToObjid, false);
		if (!attachToTag.IsNullOrEmpty())
			return GameObjectEx.Find(attachToTag, attachToObjid, false);
		if (!attachToObjid.IsNullOrEmpty())
			return GameObject.Find(attachToObjid);
		
		return null;
	}

	#endregion Private Methods
}
