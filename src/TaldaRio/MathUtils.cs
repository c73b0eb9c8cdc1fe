/*
 * Geometry helpers over 2D point lists: axis-aligned bounds, polygon centroids, Transform-to-point
 * conversion, and a decimal digit count for integers. The Transform overloads turn positions into
 * Vector2 points and reuse the Vector2 versions. Which bounds formula runs depends on a project
 * setting.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TaldaRio
{
	public static class MathUtils
	{
		public static Bounds GetAABB(List<Vector2> points, Vector2 origin)
		{
			// With the setting on, the box is centred on the midpoint of the extremes shifted by
			// origin, but its size adds their absolute values, so x from 1 to 3 gives a width of
			// 4. The other branch does not use origin and sets the exact min and max.
			if(BaseSettings<ProjectSettings>.GetInstance().GameSettings.UseHackyAABB)
			{
				// A null list or fewer than two points yields an empty Bounds at the origin in
				// both branches.
				if(points != null && points.Count > 1)
				{
					float xMin = points.Min(p => p.x);
					float yMin = points.Min(p => p.y);
					float xMax = points.Max(p => p.x);
					float yMax = points.Max(p => p.y);

					return new Bounds(
						new Vector2((xMin + xMax) / 2f, (yMin + yMax) / 2f) + origin,
						new Vector2(Mathf.Abs(xMin) + Mathf.Abs(xMax), Mathf.Abs(yMin) + Mathf.Abs(yMax))
					);
				}
				else
				{
					return new Bounds();
				}
			}
			else
			{
				var res = new Bounds();
				if(points != null && points.Count > 1)
				{
					float xMin = points.Min(p => p.x);
					float yMin = points.Min(p => p.y);
					float xMax = points.Max(p => p.x);
					float yMax = points.Max(p => p.y);

					res.SetMinMax(new Vector2(xMin, yMin), new Vector2(xMax, yMax));
				}
				return res;
			}
		}

		public static Bounds GetAABB(List<Vector2> points)
		{
			return GetAABB(points, Vector2.zero);
		}

		#region Centroid
		public static Vector2 GetCentroid(List<Vector2> polygon)
		{
			if(polygon.Count > 0)
			{
				var fCenterX = 0f;
				var fCenterY = 0f;

				var areaSum = 0f;
				var v = 0;
				var prev = polygon.Count - 1;
				while(v < polygon.Count)
				{
					// Shoelace sum: areaSum ends as twice the signed area, and the weighted sums
					// divided by three times that give the centroid. The square
					// (0,0),(2,0),(2,2),(0,2) gives areaSum 8 and sums of 24, so the result is
					// (1,1).
					var cross = polygon[prev].x * polygon[v].y - polygon[v].x * polygon[prev].y;
					areaSum += cross;
					fCenterX += (polygon[v].x + polygon[prev].x) * cross;
					fCenterY += (polygon[v].y + polygon[prev].y) * cross;
					prev = v++;
				}

				// Polygons listed clockwise, or with zero area, leave areaSum at or below zero and
				// return (0,0).
				if(areaSum > 0)
				{
					areaSum *= 3f;
					return new Vector2(fCenterX / areaSum, fCenterY / areaSum);
				}

			}

			return new Vector2();
		}

		public static Vector2 GetCentroid(List<Transform> points)
		{
			return GetCentroid(GetPositions(points));
		}

		public static Bounds GetAABB(List<Transform> points, Transform origin)
		{
			return GetAABB(GetPositions(points), origin == null ? Vector2.zero : (Vector2)origin.position);
		}

		public static List<Vector2> GetPositions(List<Transform> points)
		{
			var list = new List<Vector2>();
			foreach(var item in points)
			{
				list.Add(item.position);
			}
			return list;
		}

		/// <summary>
		/// http://stackoverflow.com/a/1890195/1027048
		/// </summary>
		/// <param name="n">The number to determine the digits of</param>
		/// <returns>A count of how many digits the given number has</returns>
		public static int Digits(this int n)
		{
			// Works in double so that negating int.MinValue cannot overflow. A minus sign adds one
			// to the count, so -42 gives 3.
			var number = (double)n;
			int fixupCompensation = 0;
			if (number < 0)
			{
				number = -number;
				fixupCompensation = 1; // because -n.Digits() == n.Digits() for all ints
			}

			if (number < 10)
			{
				return fixupCompensation + 1;
			}
			if (number < 100)
			{
				return fixupCompensation + 2;
			}
			if (number < 1000)
			{
				return fixupCompensation + 3;
			}
			if (number < 10000)
			{
				return fixupCompensation + 4;
			}
			if (number < 100000)
			{
				return fixupCompensation + 5;
			}
			if (number < 1000000)
			{
				return fixupCompensation + 6;
			}
			if (number < 10000000)
			{
				return fixupCompensation + 7;
			}
			if (number < 100000000)
			{
				return fixupCompensation + 8;
			}
			if (number < 1000000000)
			{
				return fixupCompensation + 9;
			}
			return fixupCompensation + 10;
		}

		#endregion
	}
}
