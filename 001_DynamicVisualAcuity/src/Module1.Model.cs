/*
 * Keeps the native data model in unmanaged memory laid out by byte offsets: the model with its
 * data folder, file entries and a tester, and files that each hold a vector of results. Files and
 * results are shared through 8-byte pairs of object pointer and counted control block, and the
 * last release destroys the object by its kind. Loading parses every CSV file in the data folder
 * into files. Changes to a file raise its handlers and rewrite it through a temporary file, while
 * export writes the same text to any chosen path. Managed handlers are stored as handles at
 * offsets 36 and 188.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using DynamicVisualAcuity.Core.DataModels;
using std;

internal unsafe partial class Module1
{
    /// <summary>
    /// The static field keeps the delegate reachable for the life of the class, since the camera
    /// may call it at any time after SetGyroCallback; the context is the tester pointer.
    /// </summary>
    private static readonly MVUSBCAM_GYRO_CALLBACK _gyroCallback = (gyroInfo, context, reserved) => OnGyroInfoReceived(gyroInfo, (MainDataModel.Tester*)context, reserved);

    internal static unsafe MainDataModel* InitializeMainDataModel(MainDataModel* model, string dataFolder)
    {
        byte* data = (byte*)model;
        // Zeroes the first 112 bytes (56 wide characters), so strings, vectors and handles start
        // empty.
        wmemset((char*)data, '\0', 56u);
        AssignString(GetModelDataFolderRef(model), dataFolder);
        CreateDirectory(GetStringChars(GetModelDataFolderRef(model)), null);
        // The tester is owned through the holder at 100, as a shared object of its own.
        MainDataModel.Tester* tester = (MainDataModel.Tester*)@new(320u);
        // Zeroes all 320 bytes of the tester. Offset 40 holds its model, 44 the camera handle and
        // 48 a flag.
        wmemset((char*)tester, '\0', 160u);
        *(int*)((byte*)tester + 40) = (int)model;
        *(int*)(data + 100) = (int)tester;
        *(int*)(data + 104) = (int)CreateControlBlock(tester, TesterKind);
        // Zero means no camera was opened; in that case the flag at 48 stays 0 and no callback is
        // set.
        uint camera = MVUSBCAM_Open();
        *(int*)((byte*)tester + 44) = (int)camera;
        if (camera != 0u && MVUSBCAM_SetGyroCallback(camera, _gyroCallback, tester) != 0)
        {
            *((byte*)tester + 48) = 1;
        }
        return model;
    }

    internal static unsafe void DestroyMainDataModel(MainDataModel* model)
    {
        ReleaseHolderTester(GetModelTesters(model));
        TidyEntryVector(GetModelEntries(model));
        ReleaseString(GetModelDataFolderRef(model));
        ReleaseString(GetModelTitleRef(model));
        ResetNativeDataModel((NativeDataModel*)model);
    }

    internal static unsafe void RaiseModelCollectionChanged(MainDataModel* model, MainDataModel.CollectionChangedAction action, int oldIndex, int newIndex)
    {
        // With no handler set, the change is dropped.
        if (*(int*)((byte*)model + 36) != 0)
        {
            ((MainDataModelCollectionChangedEventHandler)GetNativeHandleTarget((NativeHandle*)((byte*)model + 36)))(model, action, oldIndex, newIndex);
        }
    }

    internal static unsafe void RaiseFileCollectionChanged(MainDataModel.File* file, MainDataModel.CollectionChangedAction action, int oldIndex, int newIndex)
    {
        // The collection handler has a handle of its own at 188, with the same gate as offset 36.
        if (*(int*)((byte*)file + 188) != 0)
        {
            ((FileCollectionChangedEventHandler)GetNativeHandleTarget((NativeHandle*)((byte*)file + 188)))(file, action, oldIndex, newIndex);
        }
    }

    internal static unsafe void SetFileCollectionHandler(MainDataModel.File* file, FileCollectionChangedEventHandler handler)
    {
        SetNativeHandle((NativeHandle*)((byte*)file + 188), handler);
    }

    internal static unsafe void RaiseFilePropertyChanged(MainDataModel.File* file, string propertyName)
    {
        // The native copy exists only for the call, so handlers must read it before returning.
        StringRef* name = CreateString(propertyName);
        RaiseFilePropertyChanged(file, name);
        DestroyString(name);
    }

    internal static unsafe void LoadMainDataModel(MainDataModel* model)
    {
        // Every experiment file in the folder, in name order, replaces what was loaded before.
        TidyEntryVector(GetModelEntries(model));
        RaiseModelCollectionChanged(model, MainDataModel.CollectionChangedAction.Clear, -1, -1);
        // Ordinal sorting fixes the order, so the model's indices come out the same on each load.
        string[] paths = Directory.GetFiles(ReadString(GetModelDataFolderRef(model)), "*.csv");
        Array.Sort(paths, StringComparer.Ordinal);
        foreach (string path in paths)
        {
            string[] lines = System.IO.File.ReadAllLines(path);
            // The header fields are subject ID, reference flag and date, so "42,1,…" loads as
            // subject 42 marked as reference. Any flag other than "1" reads as not reference.
            string[] header = lines[0].Split(',');
            // Only the bare file name is kept, so SaveFile writes back to the same file in the
            // data folder.
            MainDataModel.File* file = CreateFile(model, int.Parse(header[0], CultureInfo.InvariantCulture), DateTime.ParseExact(header[2], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture), Path.GetFileName(path));
            *((byte*)file + 160) = (byte)(header[1] == "1" ? 1 : 0);
            // Each further line is one result. The new file has no collection handler yet, so
            // these adds raise nothing.
            for (int line = 1; line < lines.Length; line++)
            {
                AddFileResult(file, ParseResult(lines[line].Split(',')));
            }
            // The file is announced to the model's handler only once all its results are in.
            AddModelFile(model, file);
        }
    }

    internal static unsafe MainDataModel.File* CreateFile(MainDataModel* model, int personalId, DateTime date, string fileName)
    {
        MainDataModel.File* file = (MainDataModel.File*)@new(192u);
        byte* data = (byte*)file;
        // Zeroes all 192 bytes, so the handles at 36 and 188 start empty.
        wmemset((char*)data, '\0', 96u);
        *(int*)(data + 40) = (int)model;
        *(int*)(data + 44) = personalId;
        // Seven 16-bit fields in the order year, month, day of week, day, hour, minute, second.
        ushort* time = (ushort*)GetFileTimestamp(file);
        time[0] = (ushort)date.Year;
        time[1] = (ushort)date.Month;
        time[2] = (ushort)date.DayOfWeek;
        time[3] = (ushort)date.Day;
        time[4] = (ushort)date.Hour;
        time[5] = (ushort)date.Minute;
        time[6] = (ushort)date.Second;
        // When no name is given, the name is the date as yyyyMMddHHmmss, fourteen digits, plus
        // ".csv".
        AssignString(GetFileNameRef(file), fileName ?? date.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) + ".csv");
        return file;
    }

    internal static unsafe DateTime GetFileDate(MainDataModel.File* file)
    {
        ushort* time = (ushort*)GetFileTimestamp(file);
        // Index 2, the day of week, is skipped, and precision stops at seconds.
        return new DateTime(time[0], time[1], time[3], time[4], time[5], time[6]);
    }

    internal static unsafe void DestroyFile(MainDataModel.File* file)
    {
        // The handles at 188 and 36 are freed before the 192 bytes, so no handler outlives the
        // file.
        TidyNodeVector(GetFileResults(file));
        ReleaseString(GetFileNameRef(file));
        ReleaseNativeHandle((NativeHandle*)((byte*)file + 188));
        DestroyNotifyBase((NotifyBase*)file);
        delete(file, 192u);
    }

    internal static unsafe int AddModelFile(MainDataModel* model, MainDataModel.File* file)
    {
        // The new pair moves into the vector, which then owns the file's first count.
        int* pair = CreateSharedPair(file, FileKind);
        EntryVector* entries = GetModelEntries(model);
        AddEntry(entries, (EntryNode*)pair);
        delete(pair, 8u);
        // The new pair is last, so its index is the count minus one.
        int index = (int)GetEntryCount(entries) - 1;
        RaiseModelCollectionChanged(model, MainDataModel.CollectionChangedAction.Add, -1, index);
        return index;
    }

    internal static unsafe void RemoveModelFile(MainDataModel* model, MainDataModel.File* file)
    {
        EntryVector* entries = GetModelEntries(model);
        uint count = GetEntryCount(entries);
        for (uint index = 0u; index < count; index++)
        {
            int* pair = (int*)GetEntryAt(entries, index);
            // Only the first pair with this file pointer is removed; with no match, nothing
            // changes and nothing is raised.
            if (pair[0] == (int)file)
            {
                // The pairs after it move down one place to close the gap.
                ReleasePair(pair);
                // With 5 pairs and a match at index 1, 3 pairs (24 bytes) move down, and the end
                // pointer at offset 4 then drops by one pair.
                Buffer.MemoryCopy(pair + 2, pair, (count - index - 1u) * 8u, (count - index - 1u) * 8u);
                *(int*)((byte*)entries + 4) -= 8;
                RaiseModelCollectionChanged(model, MainDataModel.CollectionChangedAction.Remove, (int)index, -1);
                return;
            }
        }
    }

    internal static unsafe void SetFilePersonalId(MainDataModel.File* file, int personalId)
    {
        *(int*)((byte*)file + 44) = personalId;
        RaiseFilePropertyChanged(file, "PersonalId");
        // The ID is set and announced before the save, so if the write throws, the new ID stays in
        // memory and the exception reaches the caller.
        SaveFile(file);
    }

    internal static unsafe void SetFileReference(MainDataModel.File* file, bool isReference)
    {
        *((byte*)file + 160) = (byte)(isReference ? 1 : 0);
        RaiseFilePropertyChanged(file, "IsReference");
        SaveFile(file);
    }

    internal static unsafe void AddFileResult(MainDataModel.File* file, MainDataModel.Result* result)
    {
        int* pair = CreateSharedPair(result, ResultKind);
        NodeVector* results = GetFileResults(file);
        AddNode(results, (NativeResult*)pair);
        delete(pair, 8u);
        RaiseFileCollectionChanged(file, MainDataModel.CollectionChangedAction.Add, -1, (int)GetNodeVectorCount(results) - 1);
    }

    private static unsafe MainDataModel.Result* ParseResult(string[] values)
    {
        // Each of the 16 fields is read as a double in the invariant culture, then truncated to
        // int or enum where needed. A line with fewer fields throws, and extra fields are ignored.
        double[] v = new double[16];
        for (int i = 0; i < 16; i++)
        {
            v[i] = double.Parse(values[i], CultureInfo.InvariantCulture);
        }
        // 80 bytes, the size ReleaseSharedCount frees for a result.
        MainDataModel.Result* result = (MainDataModel.Result*)@new(80u);
        return InitializeResult(result, (MainDataModel.LandoltRingDirection)(int)v[0], (MainDataModel.LandoltRingDirection)(int)v[1], (MainDataModel.GyroDirection)(int)v[2], (MainDataModel.TriggerValueMode)(int)v[3], v[4], (int)v[5], (int)v[6], v[7], v[8], v[9], (int)v[10], (int)v[11], (int)v[12], (int)v[13], (int)v[14], (int)v[15]);
    }

    internal static unsafe string FormatFileText(MainDataModel.File* file)
    {
        // Line 1 is the subject, the reference flag and the date; then one line a result with
        // the values in InitializeResult's order.
        var text = new StringBuilder();
        // Uses invariant formatting and the same date format LoadMainDataModel parses.
        text.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2:yyyy-MM-dd HH:mm:ss}", GetFilePersonalId(file), IsFileReference(file) ? 1 : 0, GetFileDate(file)));
        NodeVector* results = GetFileResults(file);
        PointerCursor cursor;
        PointerCursor end;
        GetNodeVectorEnd(results, &end);
        // Cursors are compared by their first int, the position in the vector.
        for (GetNodeVectorBegin(results, &cursor); *(int*)&cursor != *(int*)&end; AdvanceCursor(&cursor))
        {
            MainDataModel.Result* result = GetNodeResult(GetCursorNode(&cursor));
            text.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10},{11},{12},{13},{14},{15}",
                (int)GetCorrectAnswer(result), (int)GetAnswer(result), (int)GetGyroDirection(result), (int)GetTriggerValueMode(result), GetTriggerValueThreshold(result),
                GetDelayTime(result), GetIntervalTime(result), GetLandoltRingSize(result), GetLandoltRingThickness(result), GetLandoltRingGapSize(result),
                GetLandoltRingColorRed(result), GetLandoltRingColorGreen(result), GetLandoltRingColorBlue(result),
                GetBackgroundColorRed(result), GetBackgroundColorGreen(result), GetBackgroundColorBlue(result)));
        }
        return text.ToString();
    }

    internal static unsafe void SaveFile(MainDataModel.File* file)
    {
        // Written beside the old file first, so a failed write leaves the old one in place.
        string path = Path.Combine(ReadString(GetModelDataFolderRef(GetFileOwner(file))), ReadString(GetFileNameRef(file)));
        // The temporary name is the file name with .tmp in place of .csv.
        string temporary = Path.ChangeExtension(path, ".tmp");
        System.IO.File.WriteAllText(temporary, FormatFileText(file));
        fixed (char* oldName = path, newName = temporary)
        {
            // Win32 MoveFile does not replace an existing file, so the old one is deleted first.
            DeleteFile(oldName);
            MoveFile(newName, oldName);
        }
    }

    internal static unsafe void ExportFile(MainDataModel.File* file, string path)
    {
        // Written straight to the chosen path, replacing any file already there.
        System.IO.File.WriteAllText(path, FormatFileText(file));
    }
}
