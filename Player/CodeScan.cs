using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;

/// <summary>
/// Reads the game's method bodies for the calls whose string argument names something the scene
/// must hold (a layer, an asset, a pool): the string literal loaded just before the call, and the
/// component type a GetComponent&lt;T&gt; right after it asks for.
/// </summary>
public static class CodeScan
{
	public struct Call
	{
		public MethodBase Caller;
		public MethodBase Callee;
		public string Literal;
		public Type NextComponent;
		// What was loaded since the call before, in order: a literal (string) or the caller's
		// parameter (its index, int); the call's last arguments where these are its arguments.
		public List<object> Arguments;
		// The caller returns this call's object.
		public bool Returned;
		// For GetComponent on the parent of a field's object (field.transform.parent.GetComponent<T>()): the field.
		public FieldInfo OnParentOf;
		// The receiver, as first loaded since the call before: the caller's own object, a field of it,
		// and the first local loaded, holding the objects of earlier calls of the same method (their indices).
		public bool OnThis;
		public FieldInfo OnField;
		public List<int> OnCalls;
		// The call's place among its method's calls.
		public int Index;
	}

	static readonly Dictionary<short, OpCode> opCodes = new Dictionary<short, OpCode>();

	static CodeScan()
	{
		foreach (FieldInfo field in typeof(OpCodes).GetFields(BindingFlags.Public | BindingFlags.Static))
		{
			var code = (OpCode)field.GetValue(null);
			opCodes[code.Value] = code;
		}
	}

	public static IEnumerable<Call> Calls(Assembly game)
	{
		const BindingFlags all = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		foreach (Type type in game.GetTypes())
		{
			var bodies = new List<MethodBase>(type.GetMethods(all));
			bodies.AddRange(type.GetConstructors(all));
			foreach (MethodBase method in bodies)
				foreach (Call call in Calls(method))
					yield return call;
		}
	}

	/// <summary>
	/// Every string literal in the type's methods, constructors and field initializers.
	/// </summary>
	public static IEnumerable<string> Literals(Type type)
	{
		const BindingFlags all = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		var bodies = new List<MethodBase>(type.GetMethods(all));
		bodies.AddRange(type.GetConstructors(all));
		foreach (MethodBase method in bodies)
		{
			byte[] il = method.GetMethodBody()?.GetILAsByteArray();
			for (int at = 0; il != null && at < il.Length;)
			{
				OpCode code = il[at] == 0xFE ? opCodes[(short)(0xFE00 | il[at + 1])] : opCodes[il[at]];
				at += code.Size;
				if (code.OperandType == OperandType.InlineString)
					yield return method.Module.ResolveString(BitConverter.ToInt32(il, at));
				at += OperandSize(code, il, at);
			}
		}
	}

	static IEnumerable<Call> Calls(MethodBase method)
	{
		byte[] il = method.GetMethodBody()?.GetILAsByteArray();
		if (il == null)
			yield break;

		string literal = null;
		int sinceLiteral = 99;
		int parameter;
		int loaded = -1;
		bool previousWasCall = false;
		FieldInfo lastField = null;
		int fieldBeforeCalls = -1;
		var arguments = new List<object>();
		// The calls whose objects each local has held.
		var locals = new Dictionary<int, List<int>>();
		var calls = new List<Call>();
		int firstLoaded = -2;
		int firstLocal = -1;
		FieldInfo fieldSinceCall = null;
		for (int at = 0; at < il.Length;)
		{
			OpCode code = il[at] == 0xFE ? opCodes[(short)(0xFE00 | il[at + 1])] : opCodes[il[at]];
			at += code.Size;
			int token = code.OperandType == OperandType.InlineString || code.OperandType == OperandType.InlineMethod ? BitConverter.ToInt32(il, at) : 0;
			int operand = code.OperandType == OperandType.ShortInlineVar ? il[at] : code.OperandType == OperandType.InlineVar ? BitConverter.ToUInt16(il, at) : -1;
			at += OperandSize(code, il, at);
			sinceLiteral++;
			int argument = code == OpCodes.Ldarg_0 ? 0 : code == OpCodes.Ldarg_1 ? 1 : code == OpCodes.Ldarg_2 ? 2 : code == OpCodes.Ldarg_3 ? 3 : code == OpCodes.Ldarg_S || code == OpCodes.Ldarg ? operand : -1;
			parameter = argument < 0 ? -1 : method.IsStatic ? argument : argument - 1;
			if (parameter >= 0)
				arguments.Add(parameter);
			int stored = code == OpCodes.Stloc_0 ? 0 : code == OpCodes.Stloc_1 ? 1 : code == OpCodes.Stloc_2 ? 2 : code == OpCodes.Stloc_3 ? 3 : code == OpCodes.Stloc_S || code == OpCodes.Stloc ? operand : -1;
			int lastLoaded = loaded;
			if (stored >= 0 && !locals.ContainsKey(stored))
				locals[stored] = new List<int>();
			if (stored >= 0 && calls.Count > 0 && previousWasCall)
				locals[stored].Add(calls.Count - 1);
			// A copy from one local to another carries what it holds.
			if (stored >= 0 && lastLoaded >= 0 && locals.ContainsKey(lastLoaded))
				locals[stored].AddRange(locals[lastLoaded]);
			loaded = code == OpCodes.Ldloc_0 ? 0 : code == OpCodes.Ldloc_1 ? 1 : code == OpCodes.Ldloc_2 ? 2 : code == OpCodes.Ldloc_3 ? 3 : code == OpCodes.Ldloc_S || code == OpCodes.Ldloc ? operand : -1;
			if (firstLocal == -1 && loaded >= 0)
				firstLocal = loaded;
			if (firstLoaded == -2 && (loaded >= 0 || argument == 0))
				firstLoaded = argument == 0 && !method.IsStatic ? -1 : loaded >= 0 ? loaded : -3;
			if (code == OpCodes.Ret && lastLoaded >= 0 && locals.ContainsKey(lastLoaded))
				foreach (int index in locals[lastLoaded])
				{
					Call returned = calls[index];
					returned.Returned = true;
					calls[index] = returned;
				}
			if (code == OpCodes.Ret && previousWasCall && calls.Count > 0)
			{
				Call returned = calls[calls.Count - 1];
				returned.Returned = true;
				calls[calls.Count - 1] = returned;
			}
			previousWasCall = code.OperandType == OperandType.InlineMethod || (previousWasCall && (code == OpCodes.Isinst || code == OpCodes.Castclass));
			// A statement's end (a store, a branch, a pop) starts a new receiver.
			if (stored >= 0 || code == OpCodes.Stfld || code == OpCodes.Pop || code.FlowControl == FlowControl.Branch || code.FlowControl == FlowControl.Cond_Branch)
			{
				firstLoaded = -2;
				firstLocal = -1;
				fieldSinceCall = null;
			}

			if (code == OpCodes.Ldfld)
			{
				try { lastField = method.Module.ResolveField(BitConverter.ToInt32(il, at - 4), method.DeclaringType?.GetGenericArguments(), null); }
				catch (ArgumentException) { lastField = null; }
				fieldBeforeCalls = calls.Count;
				fieldSinceCall = fieldSinceCall ?? lastField;
			}
			if (code.OperandType == OperandType.InlineString)
			{
				literal = method.Module.ResolveString(token);
				sinceLiteral = 0;
				arguments.Add(literal);
			}
			else if (code.OperandType == OperandType.InlineMethod)
			{
				MethodBase callee;
				try { callee = method.Module.ResolveMethod(token, method.DeclaringType?.GetGenericArguments(), method.IsGenericMethod ? method.GetGenericArguments() : null); }
				catch (ArgumentException) { continue; }
				// GetComponent<T> on a local holding a looked-up object tells what that object holds.
				if (lastLoaded >= 0 && locals.ContainsKey(lastLoaded) && callee.Name == "GetComponent" && callee.IsGenericMethod)
					foreach (int index in locals[lastLoaded])
					{
						Call looked = calls[index];
						if (looked.NextComponent == null)
							looked.NextComponent = ((MethodInfo)callee).GetGenericArguments()[0];
						calls[index] = looked;
					}
				// The first GetComponent<T> within the next few calls tells what a looked-up object holds.
				for (int back = calls.Count - 1; back >= 0 && back >= calls.Count - 4 && callee.Name == "GetComponent" && callee.IsGenericMethod; back--)
				{
					Type returned = (calls[back].Callee as MethodInfo)?.ReturnType;
					if (returned != typeof(UnityEngine.Object) && returned != typeof(UnityEngine.GameObject))
						continue;
					Call looked = calls[back];
					if (looked.NextComponent == null)
						looked.NextComponent = ((MethodInfo)callee).GetGenericArguments()[0];
					calls[back] = looked;
					break;
				}
				// A literal counts for the call that follows it within a few instructions.
				FieldInfo onParentOf = null;
				if (callee.Name == "GetComponent" && calls.Count >= 2 && calls[calls.Count - 1].Callee.Name == "get_parent" && calls[calls.Count - 2].Callee.Name == "get_transform" && lastField != null && fieldBeforeCalls == calls.Count - 2)
					onParentOf = lastField;
				calls.Add(new Call { Caller = method, Callee = callee, Literal = sinceLiteral <= 3 ? literal : null, Arguments = arguments, OnParentOf = onParentOf,
					OnThis = firstLoaded == -1 && fieldSinceCall == null, OnField = firstLoaded == -1 ? fieldSinceCall : null,
					OnCalls = firstLocal >= 0 && locals.ContainsKey(firstLocal) ? new List<int>(locals[firstLocal]) : null, Index = calls.Count });
				arguments = new List<object>();
				firstLoaded = -2;
				firstLocal = -1;
				fieldSinceCall = null;
			}
		}
		foreach (Call call in calls)
			yield return call;
	}

	static int OperandSize(OpCode code, byte[] il, int at)
	{
		switch (code.OperandType)
		{
			case OperandType.InlineNone: return 0;
			case OperandType.ShortInlineBrTarget:
			case OperandType.ShortInlineI:
			case OperandType.ShortInlineVar: return 1;
			case OperandType.InlineVar: return 2;
			case OperandType.InlineI8:
			case OperandType.InlineR: return 8;
			case OperandType.InlineSwitch: return 4 + 4 * BitConverter.ToInt32(il, at);
			default: return 4;
		}
	}
}
