using System;
using System.Threading;
using DynamicVisualAcuity.Core.DataModels;
using std;

internal unsafe partial class Module1
{
    // Kinds of object a control block owns; the kind tells ReleaseSharedCount how to destroy it.
    internal const int FileKind = 1;
    internal const int ResultKind = 2;
    internal const int TesterKind = 3;

    internal static unsafe void CopyNativeHandle(NativeHandle* destination, NativeHandle* source)
    {
        // The copy gets a handle of its own to the same object, so each side frees its own.
        int handle = *(int*)source;
        *(int*)destination = handle != 0 ? AllocHandle(GetHandleTarget(handle)) : 0;
    }

    internal static unsafe void ReleaseNativeHandle(NativeHandle* target)
    {
        int handle = *(int*)target;
        if (handle != 0)
        {
            FreeHandle(handle);
            *(int*)target = 0;
        }
    }

    internal static unsafe void SetNativeHandle(NativeHandle* target, object value)
    {
        // Frees the handle held before; a null value leaves the handle empty.
        ReleaseNativeHandle(target);
        *(int*)target = value != null ? AllocHandle(value) : 0;
    }

    internal static unsafe object GetNativeHandleTarget(NativeHandle* handle)
    {
        return *(int*)handle != 0 ? GetHandleTarget(*(int*)handle) : null;
    }

    internal static unsafe void SetHandler(NotifyBase* notifier, Delegate handler)
    {
        // The handler of every notifying object is the handle at offset 36.
        SetNativeHandle((NativeHandle*)((byte*)notifier + 36), handler);
    }

    internal static unsafe void DestroyNotifyBase(NotifyBase* notifier)
    {
        ReleaseNativeHandle((NativeHandle*)((byte*)notifier + 36));
    }

    internal static unsafe void DestroyChangeNotifier(ChangeNotifier* notifier)
    {
        ReleaseNativeHandle((NativeHandle*)((byte*)notifier + 36));
    }

    internal static unsafe void ResetNativeDataModel(NativeDataModel* model)
    {
        ReleaseNativeHandle((NativeHandle*)((byte*)model + 36));
    }

    internal static unsafe void ResetChangeSource(ChangeSourceBase* source)
    {
        ReleaseNativeHandle((NativeHandle*)((byte*)source + 36));
    }

    // These parts hold nothing beyond their notify base, so tidying them has nothing to release.
    internal static unsafe void TidyPropertyBag(PropertyBag* bag)
    {
    }

    internal static unsafe void TidyListBase(ListBase* list)
    {
    }

    internal static unsafe void TidyChangeState(ChangeStateBase* state)
    {
    }

    internal static unsafe void RaisePropertyChangeBase(PropertyChangeBase* source, MainDataModel.File* sender, StringRef* propertyName)
    {
        ((FilePropertyChangedEventHandler)GetNativeHandleTarget((NativeHandle*)((byte*)source + 36)))(sender, propertyName);
    }

    internal static unsafe void RaiseChangeSource(ChangeSourceBase* source, MainDataModel.Tester* sender, StringRef* propertyName)
    {
        ((CapturePropertyChangedEventHandler)GetNativeHandleTarget((NativeHandle*)((byte*)source + 36)))(sender, propertyName);
    }

    internal static unsafe int* CreateControlBlock(void* target, int kind)
    {
        // Use count, object pointer and kind, for 12 bytes.
        int* block = (int*)@new(12u);
        block[0] = 1;
        block[1] = (int)target;
        block[2] = kind;
        return block;
    }

    internal static unsafe void ReleaseSharedCount(uint counter)
    {
        int* block = (int*)counter;
        // The last owner destroys the object by its kind and frees the block.
        if (Interlocked.Decrement(ref block[0]) != 0)
        {
            return;
        }
        void* target = (void*)block[1];
        switch (block[2])
        {
            case FileKind:
                DestroyFile((MainDataModel.File*)target);
                break;
            case ResultKind:
                delete(target, 80u);
                break;
            case TesterKind:
                DestroyTester((MainDataModel.Tester*)target);
                break;
        }
        delete(block, 12u);
    }

    internal static unsafe int* CreateSharedPair(void* target, int kind)
    {
        // A pair with the first count of a new control block, to be moved into a vector.
        int* pair = (int*)@new(8u);
        pair[0] = (int)target;
        pair[1] = (int)CreateControlBlock(target, kind);
        return pair;
    }

    internal static unsafe void ReleasePair(int* pair)
    {
        ReleaseNodeResult((NativeResult*)pair);
        pair[0] = 0;
        pair[1] = 0;
    }

    internal static unsafe void CopyFilePair(NativeObject* destination, NativeObject* source)
    {
        CopySharedPair((int*)destination, (int*)source);
    }

    internal static unsafe void CopyResultPair(NativeResultBase* destination, NativeResultBase* source)
    {
        CopySharedPair((int*)destination, (int*)source);
    }

    private static unsafe void CopySharedPair(int* destination, int* source)
    {
        destination[0] = source[0];
        destination[1] = source[1];
        if (destination[1] != 0)
        {
            Interlocked.Increment(ref *(int*)destination[1]);
        }
    }

    internal static unsafe void GrowEntryVector(EntryVector* entries, uint count)
    {
        GrowVector((int*)entries, count, 8u);
    }

    internal static unsafe void GrowNodeVector(NodeVector* nodes, uint count)
    {
        GrowVector((int*)nodes, count, 8u);
    }

    internal static unsafe void GrowIntVector(IntVector* values, uint count)
    {
        GrowVector((int*)values, count, 4u);
    }

    private static unsafe void GrowVector(int* vector, uint count, uint elementSize)
    {
        // The capacity doubles, or grows to the size needed when doubling is not enough. The
        // elements move bytewise to the new storage and the old storage is freed.
        uint size = (uint)(vector[1] - vector[0]) / elementSize;
        uint capacity = (uint)(vector[2] - vector[0]) / elementSize;
        uint newCapacity = Math.Max(capacity * 2u, size + count);
        byte* storage = (byte*)@new(newCapacity * elementSize);
        Buffer.MemoryCopy((void*)vector[0], storage, newCapacity * elementSize, size * elementSize);
        delete((void*)vector[0], capacity * elementSize);
        vector[0] = (int)storage;
        vector[1] = (int)(storage + size * elementSize);
        vector[2] = (int)(storage + newCapacity * elementSize);
    }

    internal static unsafe void TidyEntryVector(EntryVector* entries)
    {
        TidyPairVector((int*)entries);
    }

    internal static unsafe void TidyNodeVector(NodeVector* nodes)
    {
        TidyPairVector((int*)nodes);
    }

    private static unsafe void TidyPairVector(int* vector)
    {
        // Every vector of pairs has the node vector's layout.
        ClearNodeVector((NodeVector*)vector);
        TidyVector(vector);
    }

    internal static unsafe void TidyIntVector(IntVector* values)
    {
        TidyVector((int*)values);
    }

    private static unsafe void TidyVector(int* vector)
    {
        delete((void*)vector[0], (uint)(vector[2] - vector[0]));
        vector[0] = 0;
        vector[1] = 0;
        vector[2] = 0;
    }

    internal static unsafe void InsertIntValue(IntVector* values, IntIterator* result, IteratorPosition where, MainDataModel.GyroDirection* value)
    {
        int* vector = (int*)values;
        // The value is read and the position turned into an index before growth can move the
        // storage.
        int inserted = *(int*)value;
        int index = (*(int*)&where - vector[0]) >> 2;
        if (vector[1] == vector[2])
        {
            GrowIntVector(values, 1u);
        }
        int* slot = (int*)vector[0] + index;
        Buffer.MemoryCopy(slot, slot + 1, vector[1] - (int)slot, vector[1] - (int)slot);
        *slot = inserted;
        vector[1] += 4;
        *(int*)result = (int)slot;
    }

    internal static unsafe void AssignString(StringRef* target, string value)
    {
        // Up to 7 characters stay inline; a longer string gets a heap buffer with room for the
        // terminator.
        ReleaseString(target);
        byte* data = (byte*)target;
        char* chars = (char*)data;
        if (value.Length > 7)
        {
            chars = (char*)@new((uint)(value.Length + 1) * 2u);
            *(int*)data = (int)chars;
            *(int*)(data + 20) = value.Length;
        }
        for (int i = 0; i < value.Length; i++)
        {
            chars[i] = value[i];
        }
        chars[value.Length] = '\0';
        *(int*)(data + 16) = value.Length;
    }

    internal static unsafe StringRef* CreateString(string value)
    {
        StringRef* target = (StringRef*)@new(24u);
        wmemset((char*)target, '\0', 12u);
        AssignString(target, value);
        return target;
    }

    internal static unsafe void DestroyString(StringRef* target)
    {
        ReleaseString(target);
        delete(target, 24u);
    }

    internal static unsafe char* GetStringChars(StringRef* source)
    {
        byte* data = (byte*)source;
        return *(int*)(data + 20) > 7 ? (char*)*(int*)data : (char*)data;
    }

    internal static unsafe string ReadString(StringRef* source)
    {
        return new string(GetStringChars(source), 0, *(int*)((byte*)source + 16));
    }

    internal static unsafe void ReleaseString(StringRef* target)
    {
        byte* data = (byte*)target;
        int capacity = *(int*)(data + 20);
        if (capacity > 7)
        {
            delete((void*)*(int*)data, (uint)(capacity + 1) * 2u);
        }
        *(int*)data = 0;
        *(int*)(data + 16) = 0;
        *(int*)(data + 20) = 7;
    }
}
