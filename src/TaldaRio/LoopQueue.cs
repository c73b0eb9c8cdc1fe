using System.Collections.Generic;

namespace TaldaRio
{

	/// <summary>
	/// A queue that requeues dequeued items back on the queue
	/// and can loop through all of its queued items without
	/// changing the order of its queued items.
	/// 
	/// <code>
	///		var iterateOver = LoopQueue[T].FromArray(new []{ 0,1,2,3 });
	///		
	///		// only use collection iterator when its safe
	///		// enqueing/dequing during iteration will
	///		// cause errors
	///		foreach(var element in iterateOver)
	///		{
	///			print(element)
	///		}		
	///		
	///		// returns next with looping
	///		iterateOver.Next();
	///		
	/// </code>
	/// 
	/// </summary>
	/// <typeparam name="T">The type of items this queue should contain</typeparam>
	internal class LoopQueue<T> : Queue<T>
	{

		/// <summary>
		/// Return the next item in the queue and requeue it.
		/// Any call to Next after the last item will return
		/// the first item.
		/// </summary>
		/// <returns>The next item in the queue</returns>
		public T Next()
		{
			// Peek throws on an empty queue, so Next must only be called when items exist.
			// Enqueuing before dequeuing keeps the count unchanged.
			Enqueue(Peek());
			return Dequeue();
		}

		/// <summary>
		/// Creates a new LoopQueue from items in an array
		/// </summary>
		/// <param name="array">An array of items</param>
		/// <returns>A new LoopQueue containing all of the items in the given array</returns>
		public static LoopQueue<T> FromArray(params T[] array)
		{
			// Items go in array order, so the first array element is the first one Next returns.
			var queue = new LoopQueue<T>();
			foreach (var item in array)
			{
				queue.Enqueue(item);
			}
			return queue;
		}
	}
}
