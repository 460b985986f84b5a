// Stand-in for the Parse SDK's ParseCloud (and the user log-in): runs the request on a worker task against the GameServer stand-in.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Parse
{
	public static class ParseCloud
	{
		static string applicationID;

		internal static void Initialize(string applicationID, string dotnetKey)
		{
			ParseCloud.applicationID = applicationID;
		}

		/// <summary>
		/// The parameters are copied as they would be sent; the reply comes back as the SDK decodes
		/// it: lists as List&lt;object&gt;, objects as Dictionary&lt;string, object&gt;, records as
		/// ParseObject (ParseUser for users). A refusal of the server faults the task with a
		/// ParseException.
		/// </summary>
		public static Task<T> CallFunctionAsync<T>(string name, IDictionary<string, object> parameters)
		{
			var sent = (Dictionary<string, object>)Copy(parameters, false);
			return Run(() => (T)Copy(GameServer.Call(name, sent), true));
		}

		internal static Task<ParseUser> LogInAsync(string username, string password)
		{
			return Run(() => (ParseUser)Copy(GameServer.LogIn(username, password), true));
		}

		static Task<T> Run<T>(Func<T> request)
		{
			string app = applicationID;
			int frame = Time.frameCount;
			return Task.Run(() =>
			{
				// As over a network, the reply doesn't come back within the frame that sent it.
				SpinWait.SpinUntil(() => Time.frameCount != frame, 10000);
				if (string.IsNullOrEmpty(app))
					throw new ParseException(ParseException.ErrorCode.NotInitialized, "Parse is not initialized with an application id");
				try
				{
					return request();
				}
				catch (GameServer.Refusal refusal)
				{
					throw new ParseException(refusal.ObjectNotFound ? ParseException.ErrorCode.ObjectNotFound : ParseException.ErrorCode.ScriptFailed, refusal.Message);
				}
			});
		}

		static object Copy(object value, bool decode)
		{
			var dictionary = value as IDictionary;
			if (dictionary != null)
			{
				var copy = new Dictionary<string, object>();
				foreach (DictionaryEntry entry in dictionary)
					copy[(string)entry.Key] = Copy(entry.Value, decode);
				if (decode && "Object".Equals(copy.GetValueOrDefault("__type")))
					return ToParseObject(copy);
				return copy;
			}
			var list = value as IList;
			if (list != null)
			{
				var copy = new List<object>();
				foreach (object item in list)
					copy.Add(Copy(item, decode));
				return copy;
			}
			return value;
		}

		static ParseObject ToParseObject(Dictionary<string, object> fields)
		{
			ParseObject record = "_User".Equals(fields.GetValueOrDefault("className")) ? new ParseUser() : new ParseObject();
			foreach (var field in fields)
			{
				if (field.Key != "__type" && field.Key != "className")
					record[field.Key] = field.Value;
			}
			return record;
		}
	}
}
