// Stand-in for the Win32 file functions the program calls (CreateDirectoryW, DeleteFileW,
// MoveFileW), done with System.IO and answering as Win32 does: a BOOL, nonzero on success.
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 12)]
internal struct _SECURITY_ATTRIBUTES
{
}

/// <summary>
/// wYear, wMonth, wDayOfWeek, wDay, wHour, wMinute, wSecond, wMilliseconds: eight 2-byte fields.
/// </summary>
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct _SYSTEMTIME
{
}

internal unsafe partial class Module1
{
    internal static unsafe int CreateDirectoryW(char* lpPathName, _SECURITY_ATTRIBUTES* lpSecurityAttributes)
    {
        // Fails, as Win32 does, when the directory is already there.
        string path = new string(lpPathName);
        if (Directory.Exists(path))
        {
            return 0;
        }
        return Win32Result(() => Directory.CreateDirectory(path));
    }

    internal static unsafe int DeleteFileW(char* lpFileName)
    {
        string path = new string(lpFileName);
        if (!System.IO.File.Exists(path))
        {
            return 0;
        }
        return Win32Result(() => System.IO.File.Delete(path));
    }

    internal static unsafe int MoveFileW(char* lpExistingFileName, char* lpNewFileName)
    {
        string source = new string(lpExistingFileName), destination = new string(lpNewFileName);
        return Win32Result(() => System.IO.File.Move(source, destination));
    }

    private static int Win32Result(Action action)
    {
        try
        {
            action();
            return 1;
        }
        catch (IOException)
        {
            return 0;
        }
        catch (UnauthorizedAccessException)
        {
            return 0;
        }
    }
}
