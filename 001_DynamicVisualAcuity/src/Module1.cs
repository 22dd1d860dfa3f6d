/*
 * Gives managed code access to native data-model objects by reading and writing at fixed byte
 * offsets, and wraps a few Win32 and C runtime calls. In this file Result, File, Tester and
 * MainDataModel values are reached only by adding a constant offset to the object pointer, so
 * every offset must match the native layout exactly. Vectors are three words at offsets 0, 4 and 8
 * (begin, end, capacity), and counts are the byte distance between begin and end divided by the
 * element size. Node and entry vectors hold 8-byte pairs: an object pointer and a shared-count
 * pointer that is released when nonzero. Pointers are stored and read as 32-bit ints, so this
 * layout only fits a process with 4-byte pointers.
 */
using System.Runtime.InteropServices;
using DynamicVisualAcuity.Core.DataModels;
using DynamicVisualAcuity.Core.DataModels.Native;
using std;

internal unsafe partial class Module1
{
    internal static unsafe BufferHeader* CopyNodeLink(BufferHeader* target, _One_then_variadic_args_t tag, ValueSlot* value, NativeRefHandle* source)
    {
        // The tag and value arguments are not read; only the handle in source is copied into
        // target, and target is returned so calls can be chained.
        CopyNativeHandle((NativeHandle*)target, (NativeHandle*)source);
        return target;
    }

    internal static unsafe int CreateDirectory(char* lpPathName, _SECURITY_ATTRIBUTES* lpSecurityAttributes)
    {
        // Passes the result of the wide-character Win32 call straight through: nonzero on success,
        // zero on failure.
        return CreateDirectoryW(lpPathName, lpSecurityAttributes);
    }

    internal static unsafe int DeleteFile(char* lpFileName)
    {
        return DeleteFileW(lpFileName);
    }

    internal static unsafe int MoveFile(char* lpExistingFileName, char* lpNewFileName)
    {
        return MoveFileW(lpExistingFileName, lpNewFileName);
    }

    /// <summary>
    /// Writes count copies of value starting at destination and returns the original destination
    /// pointer; a count of 0 writes nothing. The caller must own at least count chars.
    /// </summary>
    internal static unsafe char* wmemset(char* destination, [MarshalAs(UnmanagedType.U2)] char value, uint count)
    {
        char* current = destination;
        for (uint remaining = count; remaining > 0u; remaining--)
        {
            *current = value;
            current++;
        }
        return destination;
    }

    /// <summary>
    /// Does the same fill as wmemset but takes the count before the character, so swapping the last
    /// two arguments at a call site changes the meaning.
    /// </summary>
    internal static unsafe char* FillWideChars(char* first, uint count, [MarshalAs(UnmanagedType.U2)] char ch)
    {
        char* current = first;
        for (uint remaining = count; remaining > 0u; remaining--)
        {
            *current = ch;
            current++;
        }
        return first;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool CharsEqual(char* left, char* right)
    {
        // Compares only the single char each pointer addresses, not whole strings.
        return *left == *right;
    }

    [return: MarshalAs(UnmanagedType.U2)]
    internal static unsafe char ReadMetaChar(ushort* meta)
    {
        return (char)*meta;
    }

    internal static unsafe ushort ReadCharBits(char* ch)
    {
        // Reinterprets the char's 16 bits as an unsigned number without any conversion.
        return *(ushort*)ch;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool MetaEquals(ushort* left, ushort* right)
    {
        return *left == *right;
    }

    internal static unsafe ushort ReadMetaOrZero(ushort* meta)
    {
        ushort value = *meta;
        // The wide end-of-file marker reads back as 0, so callers cannot tell an end-of-file
        // value from a real zero.
        return value != EndOfFileChar() ? value : (ushort)0;
    }

    internal static ushort EndOfFileChar()
    {
        // 65535 is the wide end-of-file value that ReadMetaOrZero filters out.
        return 65535;
    }

    /// <summary>
    /// Returns the number of bytes before the first zero byte. Example: for a three-character text
    /// followed by a zero byte, end stops at text + 3 and 3 is returned; an empty text returns 0 at
    /// the early check.
    /// </summary>
    internal static unsafe uint MeasureCString(sbyte* text)
    {
        if (*text == 0)
        {
            return 0u;
        }
        sbyte* end = text;
        do
        {
            end++;
        }
        while (*end != 0);
        return (uint)(end - text);
    }

    internal static unsafe sbyte ReadSignedByte(int* meta)
    {
        // Keeps only the low 8 bits and reads them as signed, so a stored 200 comes back as -56.
        return (sbyte)*meta;
    }

    internal static unsafe int ReadUnsignedByte(sbyte* ch)
    {
        // Casting through byte first keeps values above 127 positive: a byte holding 0xFF yields
        // 255 rather than -1, so it can never be mistaken for EndOfFileInt.
        return (byte)*ch;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IntPointersEqual(int* left, int* right)
    {
        return *left == *right;
    }

    internal static unsafe int ReadIntOrZero(int* meta)
    {
        int value = *meta;
        // The end-of-file value is turned into 0, so a stored -1 and a stored 0 read back the
        // same.
        return value == EndOfFileInt() ? 0 : value;
    }

    internal static int EndOfFileInt()
    {
        // -1 is the C end-of-file value returned by fgetc, fputc and ungetc on failure.
        return -1;
    }

    /// <summary>
    /// Has an empty body; neither the container nor the other argument is read or changed.
    /// </summary>
    internal static unsafe void ReleaseContainerBase(_Container_base0* container)
    {
    }

    internal static unsafe void SwapContainerBase(_Container_base0* container, _Container_base0* other)
    {
    }

    internal static unsafe void StoreCounter(uint* counter, uint value)
    {
        *counter = value;
    }

    internal static unsafe void* GetRefCountTypeInfo(_Ref_count_base* refCount, type_info* type)
    {
        // Returns null for every input; neither argument is read.
        return null;
    }

    /// <summary>
    /// Has an empty body and ignores both arguments.
    /// </summary>
    internal static unsafe void NoOpHandles(void* first, void* second)
    {
    }

    internal static unsafe long GetCurrentTime64(long* time)
    {
        // The C runtime stores the current time in *time when time is not null and also returns
        // it, as seconds since the Unix epoch.
        return _time64(time);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ReadFileByte(sbyte* value, _iobuf* file)
    {
        // fgetc returns an int so that -1 can be told apart from every real byte value 0 to 255.
        int read = fgetc(file);
        if (read == EndOfFileInt())
        {
            // On end of file or error *value is left unchanged, so callers must check the return
            // value before using it.
            return false;
        }
        *value = (sbyte)read;
        return true;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool WriteFileByte(sbyte value, _iobuf* file)
    {
        // Succeeds unless fputc reports -1.
        return fputc(value, file) != EndOfFileInt();
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool UnreadFileByte(sbyte* value, _iobuf* file)
    {
        // The byte cast matters here: a stored 0xFF passed as sbyte would widen to -1, which
        // ungetc treats as end of file and refuses to push back. As 255 it is pushed back
        // normally.
        return ungetc((byte)*value, file) != EndOfFileInt();
    }

    internal static unsafe MainDataModel.Result* ResetResult(MainDataModel.Result* result)
    {
        // Zeroes exactly the offsets that InitializeResult writes, so the 80-byte Result block is
        // four ints, a double at 16, ints at 24 and 28, doubles at 32, 40 and 48, and six ints
        // from 56 to 79.
        byte* data = (byte*)result;
        *(int*)data = 0;
        *(int*)(data + 4) = 0;
        *(int*)(data + 8) = 0;
        *(int*)(data + 12) = 0;
        *(double*)(data + 16) = 0d;
        *(int*)(data + 24) = 0;
        *(int*)(data + 28) = 0;
        *(double*)(data + 32) = 0d;
        *(double*)(data + 40) = 0d;
        *(double*)(data + 48) = 0d;
        *(int*)(data + 56) = 0;
        *(int*)(data + 60) = 0;
        *(int*)(data + 64) = 0;
        *(int*)(data + 68) = 0;
        *(int*)(data + 72) = 0;
        *(int*)(data + 76) = 0;
        return result;
    }

    internal static unsafe MainDataModel.Result* InitializeResult(MainDataModel.Result* result, MainDataModel.LandoltRingDirection correctAnswer, MainDataModel.LandoltRingDirection answer, MainDataModel.GyroDirection gyroDirection, MainDataModel.TriggerValueMode triggerValueMode, double triggerValueThreshold, int delayTime, int intervalTime, double landoltRingSize, double landoltRingThickness, double landoltRingGapSize, int landoltRingColorRed, int landoltRingColorGreen, int landoltRingColorBlue, int backgroundColorRed, int backgroundColorGreen, int backgroundColorBlue)
    {
        // Writes the fields in argument order at fixed offsets; the getters below read the same
        // offsets. For example, landoltRingGapSize goes to bytes 48 to 55 and
        // GetLandoltRingGapSize reads them back.
        byte* data = (byte*)result;
        *(MainDataModel.LandoltRingDirection*)data = correctAnswer;
        *(MainDataModel.LandoltRingDirection*)(data + 4) = answer;
        *(MainDataModel.GyroDirection*)(data + 8) = gyroDirection;
        *(MainDataModel.TriggerValueMode*)(data + 12) = triggerValueMode;
        *(double*)(data + 16) = triggerValueThreshold;
        *(int*)(data + 24) = delayTime;
        *(int*)(data + 28) = intervalTime;
        *(double*)(data + 32) = landoltRingSize;
        *(double*)(data + 40) = landoltRingThickness;
        *(double*)(data + 48) = landoltRingGapSize;
        *(int*)(data + 56) = landoltRingColorRed;
        *(int*)(data + 60) = landoltRingColorGreen;
        *(int*)(data + 64) = landoltRingColorBlue;
        *(int*)(data + 68) = backgroundColorRed;
        *(int*)(data + 72) = backgroundColorGreen;
        *(int*)(data + 76) = backgroundColorBlue;
        return result;
    }

    internal static unsafe MainDataModel.LandoltRingDirection GetCorrectAnswer(MainDataModel.Result* result)
    {
        // The correct answer sits at offset 0, so the Result pointer itself addresses it.
        return *(MainDataModel.LandoltRingDirection*)result;
    }

    internal static unsafe MainDataModel.LandoltRingDirection GetAnswer(MainDataModel.Result* result)
    {
        return *(MainDataModel.LandoltRingDirection*)((byte*)result + 4);
    }

    internal static unsafe MainDataModel.GyroDirection GetGyroDirection(MainDataModel.Result* result)
    {
        return *(MainDataModel.GyroDirection*)((byte*)result + 8);
    }

    internal static unsafe MainDataModel.TriggerValueMode GetTriggerValueMode(MainDataModel.Result* result)
    {
        return *(MainDataModel.TriggerValueMode*)((byte*)result + 12);
    }

    internal static unsafe double GetTriggerValueThreshold(MainDataModel.Result* result)
    {
        return *(double*)((byte*)result + 16);
    }

    internal static unsafe int GetDelayTime(MainDataModel.Result* result)
    {
        return *(int*)((byte*)result + 24);
    }

    internal static unsafe int GetIntervalTime(MainDataModel.Result* result)
    {
        return *(int*)((byte*)result + 28);
    }

    internal static unsafe double GetLandoltRingSize(MainDataModel.Result* result)
    {
        return *(double*)((byte*)result + 32);
    }

    internal static unsafe double GetLandoltRingThickness(MainDataModel.Result* result)
    {
        return *(double*)((byte*)result + 40);
    }

    internal static unsafe double GetLandoltRingGapSize(MainDataModel.Result* result)
    {
        return *(double*)((byte*)result + 48);
    }

    internal static unsafe int GetLandoltRingColorRed(MainDataModel.Result* result)
    {
        return *(int*)((byte*)result + 56);
    }

    internal static unsafe int GetLandoltRingColorGreen(MainDataModel.Result* result)
    {
        return *(int*)((byte*)result + 60);
    }

    internal static unsafe int GetLandoltRingColorBlue(MainDataModel.Result* result)
    {
        return *(int*)((byte*)result + 64);
    }

    internal static unsafe int GetBackgroundColorRed(MainDataModel.Result* result)
    {
        return *(int*)((byte*)result + 68);
    }

    internal static unsafe int GetBackgroundColorGreen(MainDataModel.Result* result)
    {
        return *(int*)((byte*)result + 72);
    }

    internal static unsafe int GetBackgroundColorBlue(MainDataModel.Result* result)
    {
        return *(int*)((byte*)result + 76);
    }

    internal static unsafe void ResetPropertyBag(PropertyBag* owner)
    {
        // The bag being torn down is the sub-object 112 bytes into owner, not owner itself. Its
        // contents are tidied before its NotifyBase part is destroyed.
        PropertyBag* bag = (PropertyBag*)((byte*)owner + 112);
        TidyPropertyBag(bag);
        DestroyNotifyBase((NotifyBase*)bag);
    }

    internal static unsafe int GetFilePersonalId(MainDataModel.File* file)
    {
        // File fields are read at fixed offsets, from 36 up to 164; the string getters return
        // pointers into the File rather than copies.
        return *(int*)((byte*)file + 44);
    }

    internal static unsafe _SYSTEMTIME* GetFileTimestamp(MainDataModel.File* file)
    {
        return (_SYSTEMTIME*)((byte*)file + 48);
    }

    internal static unsafe StringRef* GetFileNameRef(MainDataModel.File* file)
    {
        return (StringRef*)((byte*)file + 64);
    }

    internal static unsafe MainDataModel.GyroAxis GetFileAxis(MainDataModel.File* file)
    {
        return *(MainDataModel.GyroAxis*)((byte*)file + 88);
    }

    internal static unsafe NodeVector* GetFileResults(MainDataModel.File* file)
    {
        // Returns the address of the embedded node vector, so changes made through it change the
        // File directly.
        return (NodeVector*)((byte*)file + 92);
    }

    internal static unsafe NodeVector* GetFileHistory(MainDataModel.File* file)
    {
        return (NodeVector*)((byte*)file + 104);
    }

    internal static unsafe double GetFileMeasureA(MainDataModel.File* file)
    {
        return *(double*)((byte*)file + 120);
    }

    internal static unsafe double GetFileMeasureB(MainDataModel.File* file)
    {
        return *(double*)((byte*)file + 128);
    }

    internal static unsafe StringRef* GetFileLabel(MainDataModel.File* file)
    {
        return (StringRef*)((byte*)file + 136);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsFileReference(MainDataModel.File* file)
    {
        // Only the single byte at offset 160 is tested; any nonzero value counts as true.
        return *((byte*)file + 160) != 0;
    }

    internal static unsafe StringRef* GetFileExtra(MainDataModel.File* file)
    {
        return (StringRef*)((byte*)file + 164);
    }

    internal static unsafe void ResetListState(ListBase* owner)
    {
        // The same tidy-then-destroy order as ResetPropertyBag, applied to the sub-object at
        // offset 104.
        ListBase* list = (ListBase*)((byte*)owner + 104);
        TidyListBase(list);
        DestroyNotifyBase((NotifyBase*)list);
    }

    internal static unsafe void RaiseFilePropertyChanged(MainDataModel.File* file, StringRef* propertyName)
    {
        // The event is raised only when the int at offset 36 is nonzero; otherwise the call does
        // nothing.
        if (*(int*)((byte*)file + 36) != 0)
        {
            RaisePropertyChangeBase((PropertyChangeBase*)file, file, propertyName);
        }
    }

    internal static unsafe MainDataModel* GetFileOwner(MainDataModel.File* file)
    {
        // The owner pointer is stored as a 32-bit int and cast back to a pointer.
        return (MainDataModel*)(*(int*)((byte*)file + 40));
    }

    internal static unsafe void ResetChangeState(ChangeStateBase* owner)
    {
        // The same tidy-then-destroy order, applied to the sub-object at offset 96 with the
        // change-notifier teardown.
        ChangeStateBase* state = (ChangeStateBase*)((byte*)owner + 96);
        TidyChangeState(state);
        DestroyChangeNotifier((ChangeNotifier*)state);
    }

    internal static unsafe uint GetTesterCamera(MainDataModel.Tester* tester)
    {
        // The int is reinterpreted as unsigned, so a negative stored value comes back as a large
        // number.
        return (uint)*(int*)((byte*)tester + 44);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsTesterActive(MainDataModel.Tester* tester)
    {
        return *((byte*)tester + 48) != 0;
    }

    internal static unsafe double GetTesterValue(MainDataModel.Tester* tester)
    {
        return *(double*)((byte*)tester + 80);
    }

    internal static unsafe MainDataModel.GyroAxis GetTesterAxis(MainDataModel.Tester* tester)
    {
        return *(MainDataModel.GyroAxis*)((byte*)tester + 88);
    }

    internal static unsafe MainDataModel.GyroDirection GetTesterDirection(MainDataModel.Tester* tester)
    {
        return *(MainDataModel.GyroDirection*)((byte*)tester + 92);
    }

    internal static unsafe MainDataModel.GyroDirection GetTesterTargetDirection(MainDataModel.Tester* tester)
    {
        return *(MainDataModel.GyroDirection*)((byte*)tester + 96);
    }

    internal static unsafe MainDataModel.TriggerValueMode GetTesterTriggerMode(MainDataModel.Tester* tester)
    {
        return *(MainDataModel.TriggerValueMode*)((byte*)tester + 100);
    }

    internal static unsafe double GetTesterAngularVelocityThreshold(MainDataModel.Tester* tester)
    {
        return *(double*)((byte*)tester + 104);
    }

    internal static unsafe double GetTesterAngularAccelerationThreshold(MainDataModel.Tester* tester)
    {
        return *(double*)((byte*)tester + 112);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsTesterRandomDelayTime(MainDataModel.Tester* tester)
    {
        return *((byte*)tester + 120) != 0;
    }

    internal static unsafe int GetTesterRandomDelayTimeMinimum(MainDataModel.Tester* tester)
    {
        return *(int*)((byte*)tester + 124);
    }

    internal static unsafe int GetTesterRandomDelayTimeMaximum(MainDataModel.Tester* tester)
    {
        return *(int*)((byte*)tester + 128);
    }

    internal static unsafe int GetTesterDelayTime(MainDataModel.Tester* tester)
    {
        return *(int*)((byte*)tester + 132);
    }

    internal static unsafe int GetTesterIntervalTime(MainDataModel.Tester* tester)
    {
        return *(int*)((byte*)tester + 136);
    }

    internal static unsafe double GetTesterLandoltRingSize(MainDataModel.Tester* tester)
    {
        return *(double*)((byte*)tester + 144);
    }

    internal static unsafe double GetTesterLandoltRingThickness(MainDataModel.Tester* tester)
    {
        return *(double*)((byte*)tester + 152);
    }

    internal static unsafe double GetTesterLandoltRingGapSize(MainDataModel.Tester* tester)
    {
        return *(double*)((byte*)tester + 160);
    }

    internal static unsafe int GetTesterLandoltRingColorRed(MainDataModel.Tester* tester)
    {
        return *(int*)((byte*)tester + 168);
    }

    internal static unsafe int GetTesterLandoltRingColorGreen(MainDataModel.Tester* tester)
    {
        return *(int*)((byte*)tester + 172);
    }

    internal static unsafe int GetTesterLandoltRingColorBlue(MainDataModel.Tester* tester)
    {
        return *(int*)((byte*)tester + 176);
    }

    internal static unsafe int GetTesterBackgroundColorRed(MainDataModel.Tester* tester)
    {
        return *(int*)((byte*)tester + 180);
    }

    internal static unsafe int GetTesterBackgroundColorGreen(MainDataModel.Tester* tester)
    {
        return *(int*)((byte*)tester + 184);
    }

    internal static unsafe int GetTesterBackgroundColorBlue(MainDataModel.Tester* tester)
    {
        return *(int*)((byte*)tester + 188);
    }

    internal static unsafe int GetTesterLevel(MainDataModel.Tester* tester)
    {
        return *(int*)((byte*)tester + 192);
    }

    internal static unsafe double GetTesterAverage(MainDataModel.Tester* tester)
    {
        return *(double*)((byte*)tester + 216);
    }

    internal static unsafe double GetTesterDeviation(MainDataModel.Tester* tester)
    {
        return *(double*)((byte*)tester + 224);
    }

    internal static unsafe MainDataModel.LandoltRingDirection GetTesterCurrentDirection(MainDataModel.Tester* tester)
    {
        return *(MainDataModel.LandoltRingDirection*)((byte*)tester + 232);
    }

    internal static unsafe TesterState GetTesterState(MainDataModel.Tester* tester)
    {
        return *(TesterState*)((byte*)tester + 236);
    }

    internal static unsafe int GetTesterResultCount(MainDataModel.Tester* tester)
    {
        byte* data = (byte*)tester;
        // Offsets 244 and 248 are the begin and end of a vector of 4-byte elements. Example: begin
        // 1000 and end 1012 give 12 >> 2 = 3 results.
        return (*(int*)(data + 248) - *(int*)(data + 244)) >> 2;
    }

    internal static unsafe int GetTesterHistoryCount(MainDataModel.Tester* tester)
    {
        byte* data = (byte*)tester;
        // Adds the element counts of two vectors of 8-byte elements, with begin and end at 256/260
        // and 268/272. Example: spans of 16 and 8 bytes give 2 + 1 = 3.
        return ((*(int*)(data + 260) - *(int*)(data + 256)) >> 3) + ((*(int*)(data + 272) - *(int*)(data + 268)) >> 3);
    }

    internal static unsafe double GetTesterLastValue(MainDataModel.Tester* tester)
    {
        return *(double*)((byte*)tester + 280);
    }

    internal static unsafe double GetTesterLastTime(MainDataModel.Tester* tester)
    {
        return *(double*)((byte*)tester + 288);
    }

    internal static unsafe void OnGyroInfoReceived(MVUSBCAM_GYRO_INFO* gyroInfo, MainDataModel.Tester* tester, void* reserved)
    {
        // The callback receives the gyro data first and the tester second; they are forwarded in
        // the opposite order, and reserved is ignored.
        ProcessGyroInfo(tester, gyroInfo);
    }

    internal static unsafe void RaiseTesterPropertyChanged(MainDataModel.Tester* tester, StringRef* propertyName)
    {
        // Like RaiseFilePropertyChanged, this is gated on the nonzero int at offset 36.
        if (*(int*)((byte*)tester + 36) != 0)
        {
            RaiseChangeSource((ChangeSourceBase*)tester, tester, propertyName);
        }
    }

    internal static unsafe MainDataModel* GetTesterOwner(MainDataModel.Tester* tester)
    {
        return (MainDataModel*)(*(int*)((byte*)tester + 40));
    }

    internal static double GetDirectionAngle(MainDataModel.LandoltRingDirection landoltRingDirection)
    {
        // Angles run clockwise in 45-degree steps from Up at 0. Example: LowerLeft maps to 225.
        // None, and any value no case matches, leaves angle at 0, the same result as Up.
        double angle = 0d;
        switch (landoltRingDirection)
        {
            case MainDataModel.LandoltRingDirection.LowerLeft:
                angle = 225d;
                break;
            case MainDataModel.LandoltRingDirection.Down:
                angle = 180d;
                break;
            case MainDataModel.LandoltRingDirection.LowerRight:
                angle = 135d;
                break;
            case MainDataModel.LandoltRingDirection.Left:
                angle = 270d;
                break;
            case MainDataModel.LandoltRingDirection.None:
                break;
            case MainDataModel.LandoltRingDirection.Right:
                angle = 90d;
                break;
            case MainDataModel.LandoltRingDirection.UpperLeft:
                angle = 315d;
                break;
            case MainDataModel.LandoltRingDirection.Up:
                angle = 0d;
                break;
            case MainDataModel.LandoltRingDirection.UpperRight:
                angle = 45d;
                break;
        }
        return angle;
    }

    internal static unsafe StringRef* GetModelDataFolderRef(MainDataModel* model)
    {
        return (StringRef*)((byte*)model + 40);
    }

    internal static unsafe StringRef* GetModelTitleRef(MainDataModel* model)
    {
        return (StringRef*)((byte*)model + 64);
    }

    internal static unsafe EntryVector* GetModelEntries(MainDataModel* model)
    {
        return (EntryVector*)((byte*)model + 88);
    }

    internal static unsafe TesterHolder* GetModelTesters(MainDataModel* model)
    {
        return (TesterHolder*)((byte*)model + 100);
    }

    internal static unsafe MainDataModel.Tester* GetHolderTester(TesterHolder* holder)
    {
        // The first word of a holder is the tester pointer, and the second word is its
        // shared-count pointer.
        return (MainDataModel.Tester*)(*(int*)holder);
    }

    internal static unsafe void ReleaseHolderTester(TesterHolder* holder)
    {
        // Only a nonzero count pointer is released. The tester pointer is not cleared, so the
        // holder must not be released twice.
        uint counter = (uint)*(int*)((byte*)holder + 4);
        if (counter != 0u)
        {
            ReleaseSharedCount(counter);
        }
    }

    internal static unsafe EntryNode* GetEntryAt(EntryVector* entries, uint position)
    {
        // There is no bounds check; position must be below GetEntryCount. Each entry is 8 bytes,
        // so position 3 addresses begin + 24.
        return (EntryNode*)(*(int*)entries + (int)(position * 8u));
    }

    internal static unsafe uint GetEntryCount(EntryVector* entries)
    {
        // Offsets 0 and 4 hold begin and end; the byte distance divided by 8 gives the entry
        // count.
        return (uint)((*(int*)((byte*)entries + 4) - *(int*)entries) >> 3);
    }

    internal static unsafe EntryIterator* GetEntryBegin(EntryVector* entries, EntryIterator* iterator)
    {
        *(int*)iterator = *(int*)entries;
        return iterator;
    }

    internal static unsafe void ClearEntryVector(EntryVector* entries)
    {
        TidyEntryVector(entries);
    }

    internal static unsafe void AddEntry(EntryVector* entries, EntryNode* value)
    {
        byte* data = (byte*)entries;
        uint last = (uint)*(int*)(data + 4);
        // Checks whether value points into this vector's own storage. The index has to be taken
        // before growing, because growth may move the storage and leave value pointing at freed
        // memory.
        bool inside = (uint)value < last && (uint)*(int*)data <= (uint)value;
        int index = 0;
        if (inside)
        {
            index = ((int)value - *(int*)data) >> 3;
        }
        // When end equals capacity (offset 8), the vector has no room left and is grown by at
        // least one slot.
        if ((int)last == *(int*)(data + 8))
        {
            GrowEntryVector(entries, 1u);
        }
        // The source is re-derived from the current base after any growth. Example: with begin
        // 2000 and value 2008, the index is 1; if growth moves the base to 3000, the source
        // becomes 3008.
        int* source = inside ? (int*)(*(int*)data + index * 8) : (int*)value;
        int* slot = (int*)(*(int*)(data + 4));
        if (slot != null)
        {
            // Moves both words into the new slot and zeroes the source, so ownership of the shared
            // count passes to the vector and the source must not release it again.
            slot[0] = source[0];
            slot[1] = source[1];
            source[0] = 0;
            source[1] = 0;
        }
        *(int*)(data + 4) += 8;
    }

    internal static unsafe EntryVector* InitEntryVector(EntryVector* entries)
    {
        // Zeroed begin, end and capacity mean an empty vector with no storage; the first AddEntry
        // then grows it because end equals capacity.
        byte* data = (byte*)entries;
        *(int*)data = 0;
        *(int*)(data + 4) = 0;
        *(int*)(data + 8) = 0;
        return entries;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsStateReady(StateBase* state)
    {
        // Tests the same offset-36 int that ClearStateFlag sets to 0.
        return *(int*)((byte*)state + 36) != 0;
    }

    internal static unsafe void ResetStateBase(StateBase* state)
    {
        ResetNativeDataModel((NativeDataModel*)state);
    }

    internal static unsafe StateBase* ClearStateFlag(StateBase* state)
    {
        *(int*)((byte*)state + 36) = 0;
        return state;
    }

    internal static unsafe void SetIntVectorEnd(IntVector* values)
    {
        *(int*)((byte*)values + 4) = *(int*)values;
    }

    internal static unsafe MainDataModel.GyroDirection* GetIntAt(IntVector* values, uint position)
    {
        // Elements are 4 bytes and are handed out typed as GyroDirection. There is no bounds
        // check; position must be below GetIntCount.
        return (MainDataModel.GyroDirection*)(*(int*)values + (int)(position * 4u));
    }

    internal static unsafe uint GetIntCount(IntVector* values)
    {
        return (uint)((*(int*)((byte*)values + 4) - *(int*)values) >> 2);
    }

    internal static unsafe IntIterator* GetIntBegin(IntVector* values, IntIterator* iterator)
    {
        *(int*)iterator = *(int*)values;
        return iterator;
    }

    internal static unsafe void ClearIntVector(IntVector* values)
    {
        TidyIntVector(values);
    }

    internal static unsafe IntIterator* InsertIntAt(IntVector* values, IntIterator* result, IteratorPosition where, MainDataModel.GyroDirection* value)
    {
        // The helper fills result with the position of the inserted value, and that same iterator
        // is returned.
        InsertIntValue(values, result, where, value);
        return result;
    }

    internal static unsafe IntVector* InitIntVector(IntVector* values)
    {
        byte* data = (byte*)values;
        *(int*)data = 0;
        *(int*)(data + 4) = 0;
        *(int*)(data + 8) = 0;
        return values;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsReadyStateSet(ReadyStateBase* state)
    {
        return *(int*)((byte*)state + 36) != 0;
    }

    internal static unsafe void ResetReadyState(ReadyStateBase* state)
    {
        ResetChangeSource((ChangeSourceBase*)state);
    }

    internal static unsafe ReadyStateBase* ClearReadyFlag(ReadyStateBase* state)
    {
        *(int*)((byte*)state + 36) = 0;
        return state;
    }

    internal static unsafe PointerCursor* AdvanceCursor(PointerCursor* cursor)
    {
        *(int*)cursor += 8;
        return cursor;
    }

    internal static unsafe NativeResult* GetCursorNode(PointerCursor* cursor)
    {
        return (NativeResult*)(*(int*)cursor);
    }

    internal static unsafe void ClearNodeVector(NodeVector* nodes)
    {
        // Walks from begin to end in 8-byte steps and releases each nonzero shared count, then
        // sets end back to begin. The storage and capacity are kept for reuse.
        byte* end = (byte*)(*(int*)((byte*)nodes + 4));
        for (byte* node = (byte*)(*(int*)nodes); node != end; node += 8)
        {
            uint counter = (uint)*(int*)(node + 4);
            if (counter != 0u)
            {
                ReleaseSharedCount(counter);
            }
        }
        *(int*)((byte*)nodes + 4) = *(int*)nodes;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsNodeVectorEmpty(NodeVector* nodes)
    {
        // Begin equal to end means empty; a freshly initialized vector, with both at 0, is empty.
        return *(int*)nodes == *(int*)((byte*)nodes + 4);
    }

    internal static unsafe uint GetNodeVectorCount(NodeVector* nodes)
    {
        // Example: begin 4000 and end 4024 give 24 >> 3 = 3 nodes.
        return (uint)((*(int*)((byte*)nodes + 4) - *(int*)nodes) >> 3);
    }

    internal static unsafe PointerCursor* GetNodeVectorEnd(NodeVector* nodes, PointerCursor* cursor)
    {
        *(int*)cursor = *(int*)((byte*)nodes + 4);
        return cursor;
    }

    internal static unsafe PointerCursor* GetNodeVectorBegin(NodeVector* nodes, PointerCursor* cursor)
    {
        *(int*)cursor = *(int*)nodes;
        return cursor;
    }

    internal static unsafe void ResetNodeVector(NodeVector* nodes)
    {
        TidyNodeVector(nodes);
    }

    internal static unsafe void AddNode(NodeVector* nodes, NativeResult* value)
    {
        byte* data = (byte*)nodes;
        uint last = (uint)*(int*)(data + 4);
        // Follows the same move-into-end steps as AddEntry: compute the index before growing, take
        // the source from the possibly moved base, then zero the source words.
        bool inside = (uint)value < last && (uint)*(int*)data <= (uint)value;
        int index = 0;
        if (inside)
        {
            index = ((int)value - *(int*)data) >> 3;
        }
        if ((int)last == *(int*)(data + 8))
        {
            GrowNodeVector(nodes, 1u);
        }
        int* source = inside ? (int*)(*(int*)data + index * 8) : (int*)value;
        int* slot = (int*)(*(int*)(data + 4));
        if (slot != null)
        {
            slot[0] = source[0];
            slot[1] = source[1];
            source[0] = 0;
            source[1] = 0;
        }
        *(int*)(data + 4) += 8;
    }

    internal static unsafe NodeVector* InitNodeVector(NodeVector* nodes)
    {
        byte* data = (byte*)nodes;
        *(int*)data = 0;
        *(int*)(data + 4) = 0;
        *(int*)(data + 8) = 0;
        return nodes;
    }

    internal static unsafe MainDataModel.Result* GetNodeResult(NativeResult* node)
    {
        // The first word of a node is the Result pointer; the second, at offset 4, is its shared
        // count.
        return (MainDataModel.Result*)(*(int*)node);
    }

    internal static unsafe void ReleaseNodeResult(NativeResult* node)
    {
        // A zero counter means no shared count is attached, so nothing is released.
        uint counter = (uint)*(int*)((byte*)node + 4);
        if (counter != 0u)
        {
            ReleaseSharedCount(counter);
        }
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsFlagHolderSet(FlagHolder* holder)
    {
        // Reads the same offset-36 int that ClearFlagHolder resets.
        return *(int*)((byte*)holder + 36) != 0;
    }

    internal static unsafe FlagHolder* ClearFlagHolder(FlagHolder* holder)
    {
        *(int*)((byte*)holder + 36) = 0;
        return holder;
    }

    internal static unsafe sbyte* GetBytePointer(BytePointerHolder* holder)
    {
        // The holder's first word is returned as a byte pointer.
        return (sbyte*)(*(int*)holder);
    }
}
