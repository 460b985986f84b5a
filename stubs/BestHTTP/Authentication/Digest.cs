// Stand-in for BestHTTP's Digest: the digest-authentication state kept for a host.
using System;

namespace BestHTTP.Authentication
{
	public enum AuthenticationTypes
	{
		Unknown,
		Basic,
		Digest
	}

	public sealed class Digest
	{
		public Uri Uri { get; private set; }

		public Digest(Uri uri)
		{
			Uri = uri;
		}

		// A digest protects every uri on its host.
		public bool IsUriProtected(Uri uri)
		{
			return string.Equals(uri.Host, Uri.Host, StringComparison.OrdinalIgnoreCase);
		}
	}
}
