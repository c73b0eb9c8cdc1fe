/*
 * Stores a name at construction and returns it from ToString.
 */
namespace TaldaRio
{
	public abstract class StringEnumBase
	{
		private readonly string name;

		protected StringEnumBase(string name)
		{
			this.name = name;
		}

		public override string ToString()
		{
			return name;
		}
	}
}
