// Stand-in for the Parse SDK's ParseException: the error a faulted cloud call ends with.
using System;

namespace Parse
{
	public class ParseException : Exception
	{
		public enum ErrorCode
		{
			ObjectNotFound = 101,
			NotInitialized = 109,
			ScriptFailed = 141,
		}

		public ParseException(ErrorCode code, string message) : base(message)
		{
			Code = code;
		}

		public ErrorCode Code { get; private set; }
	}
}
