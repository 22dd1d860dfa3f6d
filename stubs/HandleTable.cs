// Stand-in for the C++/CLI gcroot: a 4-byte native field cannot hold a GCHandle on a 64-bit
// runtime, so a handle here is a 1-based index into a table of managed objects (0 = empty).
using System.Collections.Generic;

internal unsafe partial class Module1
{
    private static readonly List<object> _handleTargets = new List<object> { null };
    private static readonly Stack<int> _freeHandles = new Stack<int>();

    internal static int AllocHandle(object target)
    {
        lock (_handleTargets)
        {
            if (_freeHandles.Count != 0)
            {
                int handle = _freeHandles.Pop();
                _handleTargets[handle] = target;
                return handle;
            }
            _handleTargets.Add(target);
            return _handleTargets.Count - 1;
        }
    }

    internal static object GetHandleTarget(int handle)
    {
        lock (_handleTargets)
        {
            return _handleTargets[handle];
        }
    }

    internal static void FreeHandle(int handle)
    {
        lock (_handleTargets)
        {
            _handleTargets[handle] = null;
            _freeHandles.Push(handle);
        }
    }
}
