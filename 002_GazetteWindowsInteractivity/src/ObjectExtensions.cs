using System;

namespace Gazette
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// Runs the action with the object; called as x?.Let(_ => ...) so it runs only for a
        /// non-null x.
        /// </summary>
        public static void Let<T>(this T self, Action<T> action)
        {
            action(self);
        }
    }
}
