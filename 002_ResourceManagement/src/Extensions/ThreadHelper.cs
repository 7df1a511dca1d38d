/*
 * Stores a thread id passed to Initialize and reports whether the calling managed thread has that
 * id.
 */
using System;

namespace ResourceManagement.Extensions
{
    public static class ThreadHelper
    {
        public static int MainThreadId { get; private set; }

        public static void Initialize(int mainThreadId)
        {
            MainThreadId = mainThreadId;
        }

        public static bool IsOnMainThread => Environment.CurrentManagedThreadId == MainThreadId;
    }
}
