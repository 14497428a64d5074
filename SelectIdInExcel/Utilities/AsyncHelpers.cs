/*
 * Runs async code to its end from synchronous callers, such as property getters that Revit
 * calls on its UI thread. The task is started on the thread pool, where there is no
 * synchronization context, so its awaits never wait for the blocked UI thread to resume them.
 */
using System;
using System.Threading.Tasks;

namespace SelectIdInExcel.Utilities
{
    public static class AsyncHelpers
    {
        /// <summary>
        /// Blocks until the task made by func finishes and returns its result. An exception from
        /// the task is rethrown as itself, not wrapped in an AggregateException.
        /// </summary>
        public static T RunSync<T>(Func<Task<T>> func)
        {
            return Task.Run(func).GetAwaiter().GetResult();
        }
    }
}
