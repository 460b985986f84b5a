using UnityEngine;

namespace AdFresca
{
	/// <summary>
	/// Represents an available reward item that the user can redeem.
	/// </summary>
	public class RewardItem
	{
		/// <summary>
		/// Name of available reward item.
		/// </summary>
		public string id;
		
		/// <summary>
		/// Quantity of available reward item.
		/// </summary>
		public int quantity;

		/// <summary>
		/// Unique value associated with current reward item.
		/// </summary>
		public string uniqueValue;

		/// <summary>
		/// Creates new reward item based on provided Android object.
		/// </summary>
		public RewardItem (AndroidJavaObject androidJavaObject)
		{
			// A null Java object leaves id and uniqueValue null and quantity 0 instead of
			// throwing.
			if (androidJavaObject == null) {
				return;
			}

			// id is filled from the Java getName getter.
			id = androidJavaObject.Call<string>("getName");
			quantity = androidJavaObject.Call<int>("getQuantity");
			uniqueValue = androidJavaObject.Call<string>("getUniqueValue");
		}
	}
}
