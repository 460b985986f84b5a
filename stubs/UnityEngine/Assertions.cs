// Stand-in for UnityEngine.Assertions.Assert: the code only names it in a using alias.
namespace UnityEngine.Assertions
{
	public static class Assert { }
}
