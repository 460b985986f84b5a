// Stand-in for Prime31's GoogleIABManager: the billing events, raised from its Update one frame after the call.
using System;
using System.Collections.Generic;
using UnityEngine;

public class GoogleIABManager : MonoBehaviour
{
	public static Action billingSupportedEvent;
	public static Action<string> billingNotSupportedEvent;
	public static Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
	public static Action<string> queryInventoryFailedEvent;
	public static Action<string, string> purchaseCompleteAwaitingVerificationEvent;
	public static Action<GooglePurchase> purchaseSucceededEvent;
	public static Action<string> purchaseFailedEvent;
	public static Action<GooglePurchase> consumePurchaseSucceededEvent;
	public static Action<string> consumePurchaseFailedEvent;

	static GoogleIABManager instance;
	static readonly Queue<Action> pending = new Queue<Action>();

	internal static void Post(Action answer)
	{
		pending.Enqueue(answer);
		if (instance == null)
			instance = new GameObject("GoogleIABManager").AddComponent<GoogleIABManager>();
	}

	internal static void Raise(Action e)
	{
		if (e != null)
			e();
	}

	internal static void Raise<T>(Action<T> e, T arg)
	{
		if (e != null)
			e(arg);
	}

	// Answers still pending when the store object goes (e.g. between boots) are dropped.
	void OnDestroy()
	{
		if (instance == this)
			pending.Clear();
	}

	void Update()
	{
		// Answers posted while these run wait for the next frame.
		for (int n = pending.Count; n > 0; n--)
			pending.Dequeue()();
	}
}
