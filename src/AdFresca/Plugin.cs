/*
 * Public entry point that forwards every call to AndroidPlugin.Instance and is reached through its
 * own lazily created Instance. Some methods first check that Application.platform is Android and
 * otherwise do nothing, or return null in the case of TestDeviceId. The remaining methods forward
 * with no check. Two parameterless overloads fill in defaults: ad size value 1 for Load and debug
 * false for CheckRewardItems.
 */
using System.Collections.Generic;

using UnityEngine;

namespace AdFresca
{
	public class Plugin {

		private static Plugin instance;

		public Plugin() {

		}

		public static Plugin Instance {
			
			get {
				if (instance == null) {
					
					instance = new Plugin();
				}
				return instance;
			}
		}

		/// <summary>
		/// Forwarded with no platform check, so AndroidPlugin and its Java class handle are created
		/// on the first call on any platform.
		/// </summary>
		public void Init(string adfreshAppKey) {
			
			AndroidPlugin.Instance.Init(adfreshAppKey);
		}
		
		public void SetGCMSenderId(string gcmSenderId) {

			// Off Android the call is dropped without error.
			if (Application.platform == RuntimePlatform.Android) {

				AndroidPlugin.Instance.SetGCMSenderId(gcmSenderId);		
			}
		}
		
		public void StartSession() {

			if (Application.platform == RuntimePlatform.Android) {

				AndroidPlugin.Instance.StartSession();	
			}
		}
		
		public void Load()
		{
			// The parameterless overload passes ad size value 1.
			Load(1);			
		}

		public void Load(int adSizeValue) {

			AndroidPlugin.Instance.Load(adSizeValue);
		}
		
		public void Show() {

			AndroidPlugin.Instance.Show();
		}
		
		public void CloseDefaultView() {

			AndroidPlugin.Instance.CloseDefaultView();
		}

		public void SetNumberOfInAppPurchases(int count) {

			AndroidPlugin.Instance.SetNumberOfInAppPurchases(count);
		}

		public void SetCustomParameter(int key, long value) {

			AndroidPlugin.Instance.SetCustomParameter(key, value);
		}

		public void SetCustomParameter(int key, bool value) {

			AndroidPlugin.Instance.SetCustomParameter(key, value);
		}

		public void SetTimeoutInterval(int seconds) {
			
			AndroidPlugin.Instance.SetTimeoutInterval(seconds);
		}

		public void SetPrintTestDeviceId(bool isEnabled) {
			
			AndroidPlugin.Instance.SetPrintTestDeviceId(isEnabled);			
		}

		public string TestDeviceId() {
			
			if (Application.platform == RuntimePlatform.Android)
			{
				// Callers get null on any platform other than Android, so they must handle a
				// missing id.
				return(AndroidPlugin.Instance.TestDeviceId());
			}
			else
			{
				return null;
			}
		}

		public void PrintTestDeviceIdByLog() {

			if (Application.platform == RuntimePlatform.Android) {

				AndroidPlugin.Instance.PrintTestDeviceIdByLog();
			}
		}
		
		public void PrintReferrerByLog() {

			if (Application.platform == RuntimePlatform.Android) {

				AndroidPlugin.Instance.PrintReferrerByLog();
			}		
		}
		
		public void SetReferrer(string referrer) {

			if (Application.platform == RuntimePlatform.Android) {

				AndroidPlugin.Instance.SetReferrer(referrer);
			}
		}

		public void CheckRewardItems() {

			// Defaults debug to false.
			CheckRewardItems(false);
		}

		public void CheckRewardItems(bool debug) {

			AndroidPlugin.Instance.CheckRewardItems(debug);
		}

		public IList<RewardItem> GetAvailableRewardItems() {

			// No platform guard here, so the Java list is read through AndroidPlugin directly.
			return AndroidPlugin.Instance.GetAvailableRewardItems();
		}

		public void LogPurchase(Purchase purchase) {

			// Only on Android is the purchase passed on, and AndroidPlugin turns it into JSON.
			if (Application.platform == RuntimePlatform.Android) {

				AndroidPlugin.Instance.LogPurchase(purchase);
			}
		}
	}
}
