using System;
using System.Threading.Tasks;

namespace ResourceManagement.Extensions
{
    public static class ParallelExtensions
    {
        /// <summary>
        /// A useful extension method for chaining tasks.  An exception in the
        /// first task is carried through to the outer task (and its tasks).
        /// If the first task is cancelled, then so will be the inner task.
        /// The call to Then can be repeated to create asynchronous pipelines.
        /// </summary>
        /// <param name="first">the first Task</param>
        /// <param name="next">A delegate that will be called when the first task is fulfilled</param>
        public static Task<T2> Then<T1, T2>(this Task<T1> first, Func<T1, Task<T2>> next)
        {
            if (first == null)
                throw new ArgumentNullException("first");
            if (next == null)
                throw new ArgumentNullException("next");

            // The returned task belongs to this TaskCompletionSource. Every path ends in one
            // TrySet call, so the outer task completes whatever happens. ExecuteSynchronously runs
            // each continuation on the thread that completed the task before it.
            var tcs = new TaskCompletionSource<T2>();
            first.ContinueWith((antecedant) =>
            {
                // InnerExceptions is passed on so callers see the original exceptions rather than
                // an AggregateException nested inside another.
                if (first.IsFaulted) tcs.TrySetException(first.Exception.InnerExceptions);
                else if (first.IsCanceled) tcs.TrySetCanceled();
                else
                {
                    try
                    {
                        var t = next(first.Result);
                        // A null task from next cancels the outer task instead of faulting it.
                        if (t == null) tcs.TrySetCanceled();
                        else if (t.IsFaulted) tcs.TrySetException(t.Exception.InnerExceptions);
                        else t.ContinueWith((t2) => {
                            if (t.IsFaulted) tcs.TrySetException(t.Exception.InnerExceptions);
                            else if (t.IsCanceled) tcs.TrySetCanceled();
                            else tcs.TrySetResult(t.Result);
                        }, TaskContinuationOptions.ExecuteSynchronously);
                    }
                    catch (Exception exc) { tcs.TrySetException(exc); }
                }
            }, TaskContinuationOptions.ExecuteSynchronously);
            return tcs.Task;
        }
    }
}
