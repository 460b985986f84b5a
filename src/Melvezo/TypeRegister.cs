using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Melvezo
{
	public class TypeRegister
	{
		private Dictionary<Type, Dictionary<object, object>> m_types = new Dictionary<Type, Dictionary<object, object>>();

		public TypeRegister()
		{
		}

		// 관리할 모듈/인터페이스/데이터를 등록합니다.
		public bool Register( object obj, object name = null )
		{
			// Keyed by the runtime type, so Find must ask for that exact type; a base class or
			// interface type finds nothing.
			Type type = obj.GetType();

			// obj에 대한 type이 없으면, 만들어 줍니다
			Dictionary<object, object> list = m_types.GetOrDefault( type );
			if( list == null )
			{
				list = new Dictionary<object, object>();
				m_types.Add( type, list );
			}

			// A null name is stored under the empty-string key, so Register(obj) and Register(obj,
			// "") share one slot; a repeat name replaces the earlier object.
			return list.AddOrUpdate(  name ?? string.Empty, obj );
		}

		// 등록해둔 타입을 등록 해제합니다.
		public bool Unregister( object obj, object name = null )
		{
			Type type = obj.GetType();

			Dictionary<object, object> list = m_types.GetOrDefault( type );
			if( list == null )
			{
				return false;
			}

			var result = list.Remove( name ?? string.Empty );

			// 빈 list가 되면, 타입을 지워줍니다.
			if( list.Count == 0 )
			{
				// Dropping the emptied inner dictionary keeps Find returning null for the type
				// instead of searching an empty list.
				m_types.Remove( type );
			}

			return result;
		}

		// 등록해둔 타입을 넘겨줍니다.
		public T Find<T>(object name = null) where T : class
		{
			return Find( typeof( T ), name ) as T;
		}

		public object Find( Type type, object name = null )
		{
			Dictionary<object, object> list = m_types.GetOrDefault( type );
			if( list == null )
			{
				return null;
			}

			return list.GetOrDefault( name ?? string.Empty );
		}

		public void Inject( object target )
		{
			Type type = target.GetType();

			// Instance members only, public and non-public; static members are never filled here.
			MemberInfo[] infos = type.GetMembers( BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.SetField | BindingFlags.SetProperty );
			foreach( var info in infos )
			{
				InjectMember( target, info );
			}
		}

		public void Uninject( object target )
		{
			Type type = target.GetType();

			MemberInfo[] infos = type.GetMembers( BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.SetField | BindingFlags.SetProperty );
			foreach( var info in infos )
			{
				UninjectMember(target, info);
			}
		}

		public void RegisterOptionVariable<T>()
		{
			RegisterOptionVariable( typeof( T ) );
		}

		public void RegisterOptionVariable( Type type )
		{
			MemberInfo[] infos = type.GetMembers( BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic );
			foreach( var info in infos )
			{
				FieldInfo fieldInfo = info as FieldInfo;
				if( fieldInfo != null )
				{
					if( !IsOptionVariable( fieldInfo.FieldType ) )
					{
						continue;
					}

					// Registers the object the static field holds at call time, under the field's
					// name, so a later reassignment of the field is not seen.
					object obj = fieldInfo.GetValue( null );
					Register( obj, fieldInfo.Name );
				}
			}
		}

		private void InjectMember( object target, MemberInfo info )
		{
			// Injection을 하지 않는 경우
			if( !info.HasAttribute<InjectionAttribute>() )
			{
				return;
			}

			var pi = info as PropertyInfo;
			var fi = info as FieldInfo;
			if (pi != null)
			{
				// 해당 값을 찾습니다.
				var found = this.Find(pi.PropertyType);
				// A missing module is logged and the member keeps its old value; the other members
				// are still processed.
				if (found == null)
				{
					UnityEngine.Debug.LogError("GameSystem.InjectMember(): Can't find the ModuleType: " + target.GetType().Name + "." + info.Name + "(" + pi.PropertyType.Name + ")");
					return;
				}

				// 정보를 갱신합니다
				pi.SetValue(target, found, null);
			}
			else if (fi != null)
			{
				// 해당 값을 찾습니다.
				var found = this.Find(fi.FieldType);
				if (found == null)
				{
					UnityEngine.Debug.LogError("GameSystem.InjectMember(): Can't find the ModuleType: " + target.GetType().Name + "." + info.Name + "(" + fi.FieldType.Name + ")");
					return;
				}

				// 정보를 갱신합니다
				fi.SetValue(target, found);
			}
			else
			{
				UnityEngine.Debug.LogError("GameSystem.InjectMember(): FAIL: " + target.GetType().Name + "." + info.Name);
			}
		}

		private void UninjectMember(object target, MemberInfo info)
		{
			// Injection을 하지 않는 경우
			if (!info.HasAttribute<InjectionAttribute>())
			{
				return;
			}

			var pi = info as PropertyInfo;
			var fi = info as FieldInfo;
			if (pi != null)
			{
				// 정보를 갱신합니다
				pi.SetValue(target, null, null);
			}
			else if (fi != null)
			{
				// 정보를 갱신합니다
				fi.SetValue(target, null);
			}
			else
			{
				UnityEngine.Debug.LogError("GameSystem.Uninject(): FAIL: " + target.GetType().Name + "." + info.Name);
			}
		}

		private bool IsOptionVariable( Type type )
		{
			// Only strict subclasses qualify; a field typed as VariableBase itself is skipped.
			return type.IsSubclassOf( typeof( VariableBase ) );
		}
	}
}
