/*
 * Builds an IHashableField of the given type through its parameterless constructor, then assigns
 * the value unconverted.
 */
using System;
using TaldaRio.Helpers.CrossPlatform;

namespace TaldaRio
{
	public static class HashableFieldFactory
	{
		public static IHashableField Create(Type type, object value)
		{
			var field = Activator.CreateInstance(type) as IHashableField;
			field.Value = value;
			return field;
		}
	}
}
