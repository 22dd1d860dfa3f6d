// Stand-in for the C++ runtime's exception_ptr copy and destroy: an exception_ptr holds a native
// handle to the exception object at 0.
internal unsafe partial class Module1
{
    internal static unsafe void __ExceptionPtrCopy(void* destination, void* source)
    {
        CopyNativeHandle((NativeHandle*)destination, (NativeHandle*)source);
    }

    internal static unsafe void __ExceptionPtrDestroy(void* target)
    {
        ReleaseNativeHandle((NativeHandle*)target);
    }
}
