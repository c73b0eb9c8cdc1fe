/*
 * Integer counterparts of Unity's 2-, 3- and 4-component float vectors, plus extension methods
 * that build them from the float vectors by flooring or ceiling each component. The structs are
 * mutable value types with public fields, an indexer for looping over components, and static
 * shorthand values. Nothing here does arithmetic, comparison or hashing beyond what a struct gets
 * by default.
 */
using System;
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio
{

	/// <summary>
	/// The extension methods below must be declared in a static class, and the structs are nested
	/// in it, so outside code names them as IVector.IVector2 and so on.
	/// </summary>
	public static class IVector
	{

		#region IVector2
		/// <summary>
		/// Mutable value type: assigning or passing it copies all fields, so changes made through a
		/// copy do not reach the original.
		/// </summary>
		public struct IVector2
		{
			public int x;

			public int y;

			/// <summary>
			/// Component count, matching the valid indexer range 0 to Length - 1.
			/// </summary>
			public const int Length = 2;

			public IVector2(int x, int y)
			{
				this.x = x;
				this.y = y;

			}

			/// <summary>
			/// Maps index 0 to x and 1 to y; any other index, including a negative one, throws
			/// IndexOutOfRangeException on both get and set.
			/// </summary>
			public int this[int index]
			{
				get
				{
					switch (index)
					{
						case 0:
							return x;
						case 1:
							return y;

						default:
							throw new IndexOutOfRangeException("Invalid Vector2 index!");
					}
				}

				set
				{
					switch (index)
					{
						case 0:
							x = value;
							break;
						case 1:
							y = value;
							break;

						default:
							throw new IndexOutOfRangeException("Invalid Vector2 index!");
					}
				}
			}

			/// <summary>
			/// Each static shorthand builds a fresh value on every read, so changing a returned
			/// value never alters later reads.
			/// </summary>
			public static IVector2 zero
			{
				get { return new IVector2(0, 0); }
			}

			public static IVector2 one
			{
				get { return new IVector2(1, 1); }
			}

			public static IVector2 two
			{
				get { return new IVector2(2, 2); }
			}


			/// <summary>
			/// Up is positive y and down is negative y; left is negative x and right is positive x.
			/// </summary>
			public static IVector2 up
			{
				get { return new IVector2(0, 1); }
			}

			public static IVector2 down
			{
				get { return new IVector2(0, -1); }
			}

			public static IVector2 left
			{
				get { return new IVector2(-1, 0); }
			}

			public static IVector2 right
			{
				get { return new IVector2(1, 0); }
			}
		}

		#endregion

		#region IVector3
		public struct IVector3
		{
			public int x;

			public int y;

			public int z;

			public const int Length = 3;

			public IVector3(int x, int y, int z)
			{
				this.x = x;
				this.y = y;
				this.z = z;

			}

			/// <summary>
			/// Same mapping as the 2-component indexer, with index 2 added for z; indexes outside 0
			/// to 2 throw.
			/// </summary>
			public int this[int index]
			{
				get
				{
					switch (index)
					{
						case 0:
							return x;
						case 1:
							return y;
						case 2:
							return z;

						default:
							throw new IndexOutOfRangeException("Invalid Vector2 index!");
					}
				}

				set
				{
					switch (index)
					{
						case 0:
							x = value;
							break;
						case 1:
							y = value;
							break;
						case 2:
							z = value;
							break;

						default:
							throw new IndexOutOfRangeException("Invalid Vector2 index!");
					}
				}
			}

			public static IVector3 zero
			{
				get { return new IVector3(0, 0, 0); }
			}

			public static IVector3 one
			{
				get { return new IVector3(1, 1, 1); }
			}

			public static IVector3 two
			{
				get { return new IVector3(2, 2, 2); }
			}

			/// <summary>
			/// Forward is positive z and back is negative z; the other directions match the
			/// 2-component ones with z set to 0.
			/// </summary>
			public static IVector3 forward
			{
				get { return new IVector3(0, 0, 1); }
			}

			public static IVector3 back
			{
				get { return new IVector3(0, 0, -1); }
			}


			public static IVector3 up
			{
				get { return new IVector3(0, 1, 0); }
			}

			public static IVector3 down
			{
				get { return new IVector3(0, -1, 0); }
			}

			public static IVector3 left
			{
				get { return new IVector3(-1, 0, 0); }
			}

			public static IVector3 right
			{
				get { return new IVector3(1, 0, 0); }
			}
		}

		#endregion

		#region IVector4
		/// <summary>
		/// Unlike the smaller structs, this one offers only the zero, one and two shorthands and no
		/// direction values.
		/// </summary>
		public struct IVector4
		{
			public int x;

			public int y;

			public int z;

			public int w;

			public const int Length = 4;

			public IVector4(int x, int y, int z, int w)
			{
				this.x = x;
				this.y = y;
				this.z = z;
				this.w = w;
			}

			public int this[int index]
			{
				get
				{
					switch (index)
					{
						case 0:
							return x;
						case 1:
							return y;
						case 2:
							return z;
						case 3:
							return w;

						default:
							throw new IndexOutOfRangeException("Invalid Vector2 index!");
					}
				}

				set
				{
					switch (index)
					{
						case 0:
							x = value;
							break;
						case 1:
							y = value;
							break;
						case 2:
							z = value;
							break;
						case 3:
							w = value;
							break;

						default:
							throw new IndexOutOfRangeException("Invalid Vector2 index!");
					}
				}
			}

			public static IVector4 zero
			{
				get { return new IVector4(0, 0, 0, 0); }
			}

			public static IVector4 one
			{
				get { return new IVector4(1, 1, 1, 1); }
			}

			public static IVector4 two
			{
				get { return new IVector4(2, 2, 2, 2); }
			}
		}

		#endregion

		#region Extensions

		/// <summary>
		/// Floors each component toward negative infinity rather than truncating toward zero, so
		/// (-1.5, 2.7) becomes (-2, 2).
		/// </summary>
		public static IVector2 FloorToInt(this Vector2 v2)
		{
			return new IVector2(Mathf.FloorToInt(v2.x), Mathf.FloorToInt(v2.y));
		}

		/// <summary>
		/// Ceils each component toward positive infinity, so (-1.5, 2.7) becomes (-1, 3).
		/// </summary>
		public static IVector2 CeilToInt(this Vector2 v2)
		{
			return new IVector2(Mathf.CeilToInt(v2.x), Mathf.CeilToInt(v2.y));
		}

		public static IVector3 FloorToInt(this Vector3 v3)
		{
			return new IVector3(Mathf.FloorToInt(v3.x), Mathf.FloorToInt(v3.y), Mathf.FloorToInt(v3.z));
		}

		public static IVector3 CeilToInt(this Vector3 v3)
		{
			return new IVector3(Mathf.CeilToInt(v3.x), Mathf.CeilToInt(v3.y), Mathf.CeilToInt(v3.z));
		}

		public static IVector4 FloorToInt(this Vector4 v4)
		{
			return new IVector4(Mathf.FloorToInt(v4.x), Mathf.FloorToInt(v4.y), Mathf.FloorToInt(v4.z),
				Mathf.FloorToInt(v4.w));
		}

		public static IVector4 CeilToInt(this Vector4 v4)
		{
			return new IVector4(Mathf.CeilToInt(v4.x), Mathf.CeilToInt(v4.y), Mathf.CeilToInt(v4.z),
				Mathf.CeilToInt(v4.w));
		}

		#endregion
	}

}
