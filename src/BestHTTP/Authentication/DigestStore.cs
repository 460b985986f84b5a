using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace BestHTTP.Authentication
{
    /// <summary>
    /// Stores Digest objects by host.
    /// </summary>
    internal static class DigestStore
    {
		/// <summary>
		/// Keyed by host only, so different ports and schemes on one host share an entry. The
		/// dictionary is static and used without a lock.
		/// </summary>
		private static Dictionary<string, Digest> digests = new Dictionary<string, Digest>();
		
		/// <summary>
		/// Returns the stored Digest for the uri's host if it protects the given uri.
		/// </summary>
		/// <param name="uri">The uri to look up</param>
		public static Digest Get(Uri uri)
		{
			Digest result = null;
			digests.TryGetValue(uri.Host, out result);
			
			// A stored digest that does not protect this uri is reported the same way as a missing
			// one.
			if (result == null || !result.IsUriProtected(uri))
				return null;

			return result;
		}

		public static Digest GetOrCreate(Uri forUri)
		{
			Digest digest = null;
			// Unlike Get, this skips the protection check and returns the existing entry for the
			// host whatever uri it was created for.
			if (!digests.TryGetValue(forUri.Host, out digest))
				digests.Add(forUri.Host, digest = new Digest(forUri));

			return digest;
		}
		
		public static void Remove(Uri uri)
		{
			// Removing a host that has no entry does nothing.
			digests.Remove(uri.Host);
		}
	}
}
