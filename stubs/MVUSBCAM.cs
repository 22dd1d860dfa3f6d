// Stand-in for the gyro camera SDK (MVUSBCAM): open, close and a gyro callback. A camera is found
// only when the environment variable MVUSBCAM_GYRO_FILE names a file of "time_ms,x,y,z" lines
// (angular velocity in deg/s); its samples are then replayed to the callback at their times on a
// background thread. Without it no camera is found.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;

/// <summary>
/// One gyro sample: the time stamp in ms and the angular velocity about X, Y and Z in deg/s.
/// </summary>
internal struct MVUSBCAM_GYRO_INFO
{
    public double TimeStamp;
    public double AngularVelocityX;
    public double AngularVelocityY;
    public double AngularVelocityZ;
}

internal unsafe delegate void MVUSBCAM_GYRO_CALLBACK(MVUSBCAM_GYRO_INFO* gyroInfo, void* context, void* reserved);

internal unsafe partial class Module1
{
    private static readonly Dictionary<uint, string> _cameras = new Dictionary<uint, string>();
    private static uint _lastCamera;

    /// <summary>
    /// Returns the camera handle, or 0 when no camera is found.
    /// </summary>
    internal static uint MVUSBCAM_Open()
    {
        string path = Environment.GetEnvironmentVariable("MVUSBCAM_GYRO_FILE");
        if (string.IsNullOrEmpty(path) || !System.IO.File.Exists(path))
        {
            return 0u;
        }
        lock (_cameras)
        {
            _cameras.Add(++_lastCamera, path);
            return _lastCamera;
        }
    }

    internal static void MVUSBCAM_Close(uint camera)
    {
        lock (_cameras)
        {
            _cameras.Remove(camera);
        }
    }

    /// <summary>
    /// Starts the replay; returns 0 for an unknown camera.
    /// </summary>
    internal static int MVUSBCAM_SetGyroCallback(uint camera, MVUSBCAM_GYRO_CALLBACK callback, void* context)
    {
        string path;
        lock (_cameras)
        {
            if (!_cameras.TryGetValue(camera, out path))
            {
                return 0;
            }
        }
        var contextAddress = (IntPtr)context;
        var thread = new Thread(() => ReplayGyroFile(camera, path, callback, contextAddress));
        thread.IsBackground = true;
        thread.Start();
        return 1;
    }

    private static void ReplayGyroFile(uint camera, string path, MVUSBCAM_GYRO_CALLBACK callback, IntPtr context)
    {
        var clock = Stopwatch.StartNew();
        double? firstTime = null;
        foreach (string line in System.IO.File.ReadLines(path))
        {
            string[] values = line.Split(',');
            if (values.Length < 4)
            {
                continue;
            }
            MVUSBCAM_GYRO_INFO gyroInfo;
            gyroInfo.TimeStamp = double.Parse(values[0], CultureInfo.InvariantCulture);
            gyroInfo.AngularVelocityX = double.Parse(values[1], CultureInfo.InvariantCulture);
            gyroInfo.AngularVelocityY = double.Parse(values[2], CultureInfo.InvariantCulture);
            gyroInfo.AngularVelocityZ = double.Parse(values[3], CultureInfo.InvariantCulture);
            firstTime = firstTime ?? gyroInfo.TimeStamp;
            int wait = (int)(gyroInfo.TimeStamp - firstTime.Value - clock.ElapsedMilliseconds);
            if (wait > 0)
            {
                Thread.Sleep(wait);
            }
            // The callback runs under the lock, so once MVUSBCAM_Close returns no callback runs.
            lock (_cameras)
            {
                if (!_cameras.ContainsKey(camera))
                {
                    return;
                }
                callback(&gyroInfo, (void*)context, null);
            }
        }
    }
}
