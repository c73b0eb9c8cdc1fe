using System;
using TaldaRio.Profiling;

namespace TaldaRio.Profiling
{

			/// <summary>
			/// Scoped Stat. This class is useful for Object Pattern wrapping scope. Instead of calling start/stop manually, simply wrap it in a scope
			/// whenever you leave the scope, or a method, the Stat will automatically end and log the variables. Very useful with object pattern.
			/// </summary>
			/// <typeparam name="TStat"></typeparam>
			public class ScopeStat<TStat> : IDisposable where TStat : IStat
			{
				bool disposed = false;

				string statInfo;
				string statCategory;
				
				private ScopeStat(string category = null, string info = null)
				{
					statInfo = info;
					statCategory = category;

					ScriptProfiler.Start<TStat>(statCategory);
				}

				/// <summary>
				/// Returns null when profiling or this stat is off, so callers must tolerate a null
				/// in a using block, which C# allows.
				/// </summary>
				public static ScopeStat<TStat> Create(string category = null, Func<string> infoFunc = null)
				{
					if (!ScriptProfiler.IsEnabled || !ScriptProfiler.IsStatEnabled<TStat>())
					{
						return null;
					}

					// The info text is computed once, at start, and only when the stat is enabled.
					return new ScopeStat<TStat>(category, infoFunc?.Invoke());
				}

				public void Dispose()
				{
					Dispose(true);
					GC.SuppressFinalize(this);
				}

				protected virtual void Dispose(bool disposing)
				{
					if (!disposed)
					{
						// Setting the flag first means the stat is stopped at most once, whether
						// through Dispose or the finalizer.
						disposed = true;
						ScriptProfiler.Stop<TStat>(statCategory, statInfo);
					}
				}

				~ScopeStat()
				{
					// A stat that is never disposed is stopped from the finalizer thread at an
					// unpredictable time.
					Dispose(false);
				}
			}
		}
