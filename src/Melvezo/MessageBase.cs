/*
 * Carries two untyped public object values, First and Second, with no behavior.
 */
namespace Melvezo
{
	public class MessageBase
	{
		public object First;

		public object Second;
	}
}
