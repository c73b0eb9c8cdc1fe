namespace TaldaRio.Jobs 
{
    using System;
    using System.Collections.Generic;

    public static class AsyncForeachRunner<T>
    {
        /// <summary>
        /// ForEach that runs the action method on each item asynchronously, and waits to finish the collection after all items processed.
        /// </summary>
        /// <param name="collection">The collection of items to processes</param>
        /// <param name="action">The action to perform on each item</param>
        /// <param name="onFinished">Callback when all items are processed</param>
        public static void ForEach<TItem>(IEnumerable<TItem> collection, Action<TItem, Action<bool>> action, Action onFinished)
        {
            // The enumerator is kept across callbacks, so items run one after another, each
            // starting only when the previous one reports back.
            IEnumerator<TItem> iterator = collection.GetEnumerator();
            StartRecursiveAction(iterator, action, onFinished);
        }

        /// <summary>
        /// Helper method to recurse through the collection, and run the action until next as returned true.
        /// </summary>
        /// <param name="iterator">The collection iterator</param>
        /// <param name="action">The action to preform at each item until return of true</param>
        /// <param name="onFinished">Callback when all items are processed</param>
        private static void StartRecursiveAction<TItem>(IEnumerator<TItem> iterator, Action<TItem, Action<bool>> action, Action onFinished)
        {
            // finished all actions
            if (!iterator.MoveNext())
            {
                // An empty collection calls onFinished right away, without waiting.
                onFinished.Invoke();
                return;
            }
            // start next
            action.Invoke(iterator.Current, (processNext) =>
            {
                // process next action in chain
                if (processNext)
                {
                    // Each item that completes synchronously adds a stack frame, so a long run of
                    // synchronous callbacks recurses deeply.
                    StartRecursiveAction(iterator, action, onFinished);
                }
                // exit chain
                else
                {
                    // Passing false ends the chain early; the remaining items never run.
                    onFinished.Invoke();
                }
            });
        }
    }
}
