/*
 * Describes injector configuration as serializable data: a named collection holds buckets, and
 * each bucket carries class redirects, service injections and a merge operation.
 * DependencyBucket.Merge folds buckets in array order into one new bucket. Each bucket's operation
 * decides whether its lists append to, replace, or take precedence over what the earlier buckets
 * built. Redirect equality depends only on the old class name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TaldaRio.Extensions;

namespace TaldaRio.IOC
{
	[Serializable]
	public class DependencyBucketCollection : Hashable
	{
		[HashableField("name", null)]
		public string CollectionName;

		[HashableField("buckets", null)]
		public List<DependencyBucket> Buckets;
	}

	[Serializable]
	public class DependencyBucket : Hashable
	{
		/// <summary>
		/// Indicates the kind of bucket.
		/// </summary>
		public enum MergeOperation
		{
			/// <summary>
			/// Will override the current bucket settings.
			/// </summary>
			Replace,

			/// <summary>
			/// Will append the current bucket settings.
			/// </summary>
			Add,

			/// <summary>
			/// Will add the current settings to the fall back buckets.
			/// </summary>
			Merge,
		}

		[HashableField("name", null)]
		public string BucketName;

		/// <summary>
		/// Read only by Merge, where it selects how this bucket's lists combine with the result
		/// built from the earlier buckets.
		/// </summary>
		[HashableField("operation", null)]
		public MergeOperation Operation;

		[HashableField("class_redirectors", null)]
		public List<DependencyClassRedirect> ClassRedirectors;

		[HashableField("service_injections", null)]
		public List<DependencyServiceInjection> ServiceInjections;

		public DependencyBucket()
		{
		}

		/// <summary>
		/// Order matters, because each bucket acts on what the earlier ones built. Example: a first
		/// bucket with Add and redirects [A, B], then a second with Merge and [C], gives [C, A, B].
		/// A third bucket with Replace and an empty list then clears the redirects to []. An empty
		/// array yields a bucket with two empty lists. A null entry in the array throws when its
		/// Operation is read.
		/// </summary>
		public static DependencyBucket Merge(params DependencyBucket[] buckets)
		{
			// Both lists are created here so the switch below can append and clear without null
			// checks; Merge assigns only these two lists on the result.
			DependencyBucket mergedBucket = CreateOrNull<DependencyBucket>(new Hashtable(), /*safe:*/false);
			mergedBucket.ClassRedirectors = new List<DependencyClassRedirect>();
			mergedBucket.ServiceInjections = new List<DependencyServiceInjection>();

			foreach (DependencyBucket bucket in buckets)
			{
				switch (bucket.Operation)
				{
					case DependencyBucket.MergeOperation.Add:
					{
						if (bucket.ClassRedirectors != null)
							mergedBucket.ClassRedirectors.AddUniqueRange(bucket.ClassRedirectors);

						if (bucket.ServiceInjections != null)
							mergedBucket.ServiceInjections.AddUniqueRange(bucket.ServiceInjections);

						break;
					}

					case DependencyBucket.MergeOperation.Replace:
					{
						// Under Replace, a null or empty list still clears the accumulated list,
						// whereas Add and Merge skip a null list and leave the result as it was.
						if (bucket.ClassRedirectors == null || bucket.ClassRedirectors.Count == 0)
							mergedBucket.ClassRedirectors.Clear();
						else
						{
							mergedBucket.ClassRedirectors.Clear();
							mergedBucket.ClassRedirectors.AddUniqueRange(bucket.ClassRedirectors);
						}
						if (bucket.ServiceInjections == null || bucket.ServiceInjections.Count == 0)
							mergedBucket.ServiceInjections.Clear();
						else
						{
							mergedBucket.ServiceInjections.Clear();
							mergedBucket.ServiceInjections.AddUniqueRange(bucket.ServiceInjections);
						}
						break;
					}

					case DependencyBucket.MergeOperation.Merge:
					{
						if (bucket.ClassRedirectors != null)
						{
							// The current entries are copied aside, then the bucket's entries go
							// in first and the earlier ones after them, so this bucket's entries
							// lead the list.
							var tmp = new List<DependencyClassRedirect>();
							tmp.AddRange(mergedBucket.ClassRedirectors);
							mergedBucket.ClassRedirectors.Clear();
							mergedBucket.ClassRedirectors.AddUniqueRange(bucket.ClassRedirectors);
							mergedBucket.ClassRedirectors.AddUniqueRange(tmp);
						}

						if (bucket.ServiceInjections != null)
						{
							var tmp = new List<DependencyServiceInjection>();
							tmp.AddRange(mergedBucket.ServiceInjections);
							mergedBucket.ServiceInjections.Clear();
							mergedBucket.ServiceInjections.AddUniqueRange(bucket.ServiceInjections);
							mergedBucket.ServiceInjections.AddUniqueRange(tmp);
						}
						break;
					}
				}
			}

			return mergedBucket;
		}
	}

	/// <summary>
	/// Defines a class redirection.
	/// </summary>
	[Serializable]
	public class DependencyClassRedirect : Hashable
	{
		[HashableField("old_class_name", "", null)]
		public string OldClassName = string.Empty;

		[HashableField("new_class_name", "", null)]
		public string NewClassName = string.Empty;

		public DependencyClassRedirect() { }

		/// <summary>
		/// Equality and hash code depend on OldClassName only, compared with EqualsIgnoreCase.
		/// NewClassName is ignored, so two redirects for the same old name count as equal.
		/// </summary>
		public override bool Equals(object other)
		{
			return Equals(other as DependencyClassRedirect);
		}

		public bool Equals(DependencyClassRedirect other)
		{
			return other != null && other.OldClassName.EqualsIgnoreCase(OldClassName);
		}

		public override int GetHashCode()
		{
			return OldClassName.GetHashCode();
		}
	}
}
