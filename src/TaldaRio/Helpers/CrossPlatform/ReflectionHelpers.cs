/*
 * Extension methods over reflection types. The X-suffixed members forward directly to the matching
 * Type or MemberInfo member, giving callers one name to use. GetMemberType classifies a member by
 * the runtime class of its reflection object. GetUnderlyingType and SetValue dispatch on that
 * class to reach the field, property, event or method behind it.
 */
using System;
using System.Reflection;

namespace TaldaRio.Helpers.CrossPlatform
{
	public static class ReflectionHelpers
	{
		public static bool IsAssignableFromX(this Type type, Type other)
		{
			return type.IsAssignableFrom(other);
		}

		public static bool IsSubclassOfX(this Type type, Type other)
		{
			return type.IsSubclassOf(other);
		}

		public static bool IsPrimitiveTypeX(this Type type)
		{
			return type.IsPrimitive;
		}

		public static bool IsPublicX(this Type type)
		{
			return type.IsPublic;
		}

		public static bool IsNotPublicX(this Type type)
		{
			return type.IsNotPublic;
		}

		public static bool IsValueTypeX(this Type type)
		{
			return type.IsValueType;
		}

		public static bool IsArrayX(this Type type)
		{
			return type.IsArray;
		}

		public static bool IsEnumX(this Type type)
		{
			return type.IsEnum;
		}

		public static Type GetElementTypeX(this Type type)
		{
			return type.GetElementType();
		}

		public static object[] GetCustomAttributesX(this Type type, bool inherit)
		{
			return type.GetCustomAttributes(inherit);
		}

		public static object[] GetCustomAttributesX(this Type type, Type attributeType, bool inherit)
		{
			return type.GetCustomAttributes(attributeType, inherit);
		}

		public static object[] GetCustomAttributesX(this MemberInfo field, bool inherit)
		{
			return field.GetCustomAttributes(inherit);
		}

		public static object[] GetCustomAttributesX(this MemberInfo field, Type attributeType, bool inherit)
		{
			return field.GetCustomAttributes(attributeType, inherit);
		}
		
		// Based on Json.Net code (https://github.com/JamesNK/Newtonsoft.Json/blob/master/Src/Newtonsoft.Json/Utilities/ReflectionUtils.cs).
		public static MemberTypes GetMemberType(this MemberInfo member)
		{
			if(member is FieldInfo)
				return MemberTypes.Field;
			if(member is ConstructorInfo)
				return MemberTypes.Constructor;
			if(member is PropertyInfo)
				return MemberTypes.Property;
			if(member is EventInfo)
				return MemberTypes.Event;
			if(member is MethodInfo)
				return MemberTypes.Method;
			// This tests the reflection object's own class, not the member it describes. A
			// top-level class is always either public or not-public, so Custom is reached only
			// when that class is nested.
			var type = member.GetType();
			if(type.IsPublicX() || type.IsNotPublicX())
				return MemberTypes.NestedType;
			return MemberTypes.Custom;
		}
		
		//Based on SimpleJSON.Net reflection code
		public static Type GetUnderlyingType(this MemberInfo member)
		{
			switch(member.GetMemberType())
			{
				case MemberTypes.Field:
					return ((FieldInfo)member).FieldType;
				case MemberTypes.Property:
					return ((PropertyInfo)member).PropertyType;
				case MemberTypes.Event:
					return ((EventInfo)member).EventHandlerType;
				case MemberTypes.Method:
					return ((MethodInfo)member).GetParameters().GetType();
				// Constructors, nested types and custom members have no single value type here and
				// throw ArgumentException.
				default:
					throw new ArgumentException("MemberInfo must be if type FieldInfo, MethodInfo, PropertyInfo or EventInfo", "member");
			}
		}

		//Based on SimpleJSON.Net reflection code
		public static bool SetValue(this MemberInfo m, object instance, object value)
		{
			// Fields are tried first, then properties, each by an as-cast, so the order only
			// matters for members that are both.
			var field = m as FieldInfo;
			if (field != null)
			{
				field.SetValue(instance, value);
				return true;
			}

			var prop = m as PropertyInfo;
			if (prop != null)
			{
				prop.SetValue(instance, value, null);
				return true;
			}

			var method = m as MethodInfo;
			if (method != null)
				method.Invoke(instance, new[] {value});
			// True only when a field or property was assigned. Any other member gives false; a
			// method is invoked first with value as its one argument.
			return false;
		}
	}
}
