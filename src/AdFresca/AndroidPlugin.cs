/*
 * Relays the plugin API to static methods of the Java class com.adfresca.unity.AdFrescaPlugin
 * through Unity's JNI bridge. A lazily created single instance holds the AndroidJavaClass handle,
 * and most methods are a single CallStatic that passes the Java method name and the arguments
 * unchanged. TestDeviceId reads a string back. GetAvailableRewardItems walks a returned Java list.
 * LogPurchase sends the purchase as JSON text.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace AdFresca
{
	/// <summary>
	/// AndroidPlugin forwards the plugin API to the native Android plugin class.
	/// </summary>
	public class AndroidPlugin {
	
		/// <summary>
		/// Created on the first read of Instance and reused after that.
		/// </summary>
		private static AndroidPlugin instance;
		
		private AndroidJavaClass pluginClass;
		
		public AndroidPlugin() {

			// Every forwarding method below uses this one handle, so the Java class is looked up
			// once for each instance.
			pluginClass = new AndroidJavaClass("com.adfresca.unity.AdFrescaPlugin");
		}
		
		public static AndroidPlugin Instance {

			get {
				
				// Lazy creation, so the Java class is only bound once a caller first needs it.
				if (instance == null) {
					
					instance = new AndroidPlugin();
				}
				return instance;
			}
		}
		
		public void Init(string adfreshAppKey) {
			
			pluginClass.CallStatic("init", adfreshAppKey);
		}
		
		public void SetGCMSenderId(string gcmSenderId) {
			
			pluginClass.CallStatic("setGCMSenderId", gcmSenderId);
		}
		
		public void StartSession() {
			
			pluginClass.CallStatic("startSession");
		}
		
		public void Load(int adSizeValue) {
		
			pluginClass.CallStatic("load", adSizeValue);
		}
		
		public void Show() {
			
			pluginClass.CallStatic("show");
		}
		
		public void CloseDefaultView() {
			
			pluginClass.CallStatic("closeDefaultView");
		}

		public void SetNumberOfInAppPurchases(int count) {

			pluginClass.CallStatic("setInAppPurchaseCount", count);
		}

		public void SetCustomParameter(int key, long value) {

			// The long and bool overloads reach the Java setCustomParameter overload whose
			// parameter type matches the C# argument.
			pluginClass.CallStatic("setCustomParameter", key, value);
		}

		public void SetCustomParameter(int key, bool value) {

			pluginClass.CallStatic("setCustomParameter", key, value);
		}

		public void SetTimeoutInterval(int seconds) {
			
			pluginClass.CallStatic("setTimeoutInterval", seconds);
		}

		public void SetPrintTestDeviceId(bool isEnabled) {
			
			pluginClass.CallStatic("setPrintTestDeviceId", isEnabled);			
		}

		public string TestDeviceId() {

			string testDeviceId = pluginClass.CallStatic<string>("getTestDeviceId");
			return testDeviceId;
		}

		public void PrintTestDeviceIdByLog() {
			
			pluginClass.CallStatic("printTestDeviceIdByLog");
		}
		
		public void PrintReferrerByLog() {
			
			pluginClass.CallStatic("printReferrerByLog");
		}
		
		public void SetReferrer(string referrer) {
			
			pluginClass.CallStatic("setReferrer", referrer);
		}

		public void CheckRewardItems(bool debug) {

			pluginClass.CallStatic("checkRewardItems", debug);
		}

		public IList<RewardItem> GetAvailableRewardItems() {

			IList<RewardItem> list = new List<RewardItem>();

			// Reads the Java list through size() and get(i) and wraps each element in a
			// RewardItem, which copies its name, quantity and unique value. An empty Java list
			// gives an empty IList.
			AndroidJavaObject items = pluginClass.CallStatic<AndroidJavaObject>("getAvailableRewardItems");
			int size = items.Call<int>("size");
			for (int i = 0; i < size; i++) {

				AndroidJavaObject itemObject = items.Call<AndroidJavaObject>("get", i);
				RewardItem item = new RewardItem(itemObject);
				list.Add(item);
			}

			return list;
		}

		public void LogPurchase(Purchase purchase) {

			// Purchase.ToString serialises all public fields to JSON with LitJson, so the Java
			// side receives one string.
			pluginClass.CallStatic("logPurchase", purchase.ToString());
		}
	}
}
