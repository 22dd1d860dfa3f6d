/*
 * Drives one visual acuity test over a native Tester block, reading and writing its fields at
 * fixed byte offsets. StartTest creates a file in the owning model and keeps that model entry's
 * pair at offset 296. ProcessGyroInfo then advances a state machine on each gyro sample: Delay,
 * then Idle, then ShowingLandoltRing, then WaitingForAnswer. AnswerTest turns each answer into a
 * result and starts the next delay. FinishTest saves the file, while CancelTest removes it from
 * the model, and both release the pair. The test procedures share the tester fields and
 * _testerLock, so samples and answers never interleave mid-step.
 */
using System;
using DynamicVisualAcuity.Core.DataModels;
using std;

internal unsafe partial class Module1
{
    // The gyro callback comes on another thread than the keys, so the procedure takes this lock.
    private static readonly object _testerLock = new object();
    /// <summary>
    /// Used by BeginTrialDelay and by the ring direction draw, both only inside _testerLock,
    /// because System.Random is not thread-safe.
    /// </summary>
    private static readonly Random _random = new Random();

    /// <summary>
    /// The setters write configuration straight into the tester at offsets 88 to 188, with no range
    /// checks and without raising PropertyChanged; RaiseTesterPropertyChanged is a separate call
    /// for that.
    /// </summary>
    internal static unsafe void SetTesterGyroAxis(MainDataModel.Tester* tester, MainDataModel.GyroAxis gyroAxis)
    {
        *(MainDataModel.GyroAxis*)((byte*)tester + 88) = gyroAxis;
    }

    internal static unsafe void SetTesterTriggerValueMode(MainDataModel.Tester* tester, MainDataModel.TriggerValueMode triggerValueMode)
    {
        *(MainDataModel.TriggerValueMode*)((byte*)tester + 100) = triggerValueMode;
    }

    internal static unsafe void SetTesterAngularVelocityThreshold(MainDataModel.Tester* tester, double angularVelocityThreshold)
    {
        *(double*)((byte*)tester + 104) = angularVelocityThreshold;
    }

    internal static unsafe void SetTesterAngularAccelerationThreshold(MainDataModel.Tester* tester, double angularAccelerationThreshold)
    {
        *(double*)((byte*)tester + 112) = angularAccelerationThreshold;
    }

    /// <summary>
    /// Stored as a single byte, 1 for true and 0 for false.
    /// </summary>
    internal static unsafe void SetTesterRandomDelayTime(MainDataModel.Tester* tester, bool randomDelayTime)
    {
        *((byte*)tester + 120) = (byte)(randomDelayTime ? 1 : 0);
    }

    /// <summary>
    /// Together with the maximum at 128, this bounds the random trial delay that BeginTrialDelay
    /// draws, and both ends can be drawn.
    /// </summary>
    internal static unsafe void SetTesterRandomDelayTimeMinimum(MainDataModel.Tester* tester, int randomDelayTimeMinimum)
    {
        *(int*)((byte*)tester + 124) = randomDelayTimeMinimum;
    }

    internal static unsafe void SetTesterRandomDelayTimeMaximum(MainDataModel.Tester* tester, int randomDelayTimeMaximum)
    {
        *(int*)((byte*)tester + 128) = randomDelayTimeMaximum;
    }

    /// <summary>
    /// The fixed trial delay used when random delay is off; it is compared against gyro timestamps,
    /// so it is in the same units as TimeStamp.
    /// </summary>
    internal static unsafe void SetTesterDelayTime(MainDataModel.Tester* tester, int delayTime)
    {
        *(int*)((byte*)tester + 132) = delayTime;
    }

    /// <summary>
    /// How long the ring stays in ShowingLandoltRing before the state moves on to WaitingForAnswer,
    /// in timestamp units.
    /// </summary>
    internal static unsafe void SetTesterIntervalTime(MainDataModel.Tester* tester, int intervalTime)
    {
        *(int*)((byte*)tester + 136) = intervalTime;
    }

    internal static unsafe void SetTesterLandoltRingSize(MainDataModel.Tester* tester, double landoltRingSize)
    {
        *(double*)((byte*)tester + 144) = landoltRingSize;
    }

    internal static unsafe void SetTesterLandoltRingThickness(MainDataModel.Tester* tester, double landoltRingThickness)
    {
        *(double*)((byte*)tester + 152) = landoltRingThickness;
    }

    internal static unsafe void SetTesterLandoltRingGapSize(MainDataModel.Tester* tester, double landoltRingGapSize)
    {
        *(double*)((byte*)tester + 160) = landoltRingGapSize;
    }

    /// <summary>
    /// Color channels are stored as plain ints; nothing here limits them to 0..255.
    /// </summary>
    internal static unsafe void SetTesterLandoltRingColorRed(MainDataModel.Tester* tester, int landoltRingColorRed)
    {
        *(int*)((byte*)tester + 168) = landoltRingColorRed;
    }

    internal static unsafe void SetTesterLandoltRingColorGreen(MainDataModel.Tester* tester, int landoltRingColorGreen)
    {
        *(int*)((byte*)tester + 172) = landoltRingColorGreen;
    }

    internal static unsafe void SetTesterLandoltRingColorBlue(MainDataModel.Tester* tester, int landoltRingColorBlue)
    {
        *(int*)((byte*)tester + 176) = landoltRingColorBlue;
    }

    internal static unsafe void SetTesterBackgroundColorRed(MainDataModel.Tester* tester, int backgroundColorRed)
    {
        *(int*)((byte*)tester + 180) = backgroundColorRed;
    }

    internal static unsafe void SetTesterBackgroundColorGreen(MainDataModel.Tester* tester, int backgroundColorGreen)
    {
        *(int*)((byte*)tester + 184) = backgroundColorGreen;
    }

    internal static unsafe void SetTesterBackgroundColorBlue(MainDataModel.Tester* tester, int backgroundColorBlue)
    {
        *(int*)((byte*)tester + 188) = backgroundColorBlue;
    }

    internal static unsafe MainDataModel.File* GetTesterFile(MainDataModel.Tester* tester)
    {
        // Reads the object pointer half of the pair at 296 that StartTest fills, so it is
        // meaningful only while a test holds that pair.
        return (MainDataModel.File*)(*(int*)((byte*)tester + 296));
    }

    internal static unsafe int GetTesterTrialDelay(MainDataModel.Tester* tester)
    {
        // The delay chosen by the latest BeginTrialDelay, kept so that the Delay state and each
        // result can use it.
        return *(int*)((byte*)tester + 312);
    }

    internal static unsafe void RaiseTesterPropertyChanged(MainDataModel.Tester* tester, string propertyName)
    {
        // Wraps the name in a native string for the pointer overload and frees it right after, so
        // the name lives only for the duration of that call.
        StringRef* name = CreateString(propertyName);
        RaiseTesterPropertyChanged(tester, name);
        DestroyString(name);
    }

    /// <summary>
    /// Each state change also stamps the time at 304, which ProcessGyroInfo subtracts from each
    /// sample's timestamp to measure how long the current state has lasted.
    /// </summary>
    private static unsafe void SetTesterState(MainDataModel.Tester* tester, TesterState state, double time)
    {
        *(TesterState*)((byte*)tester + 236) = state;
        *(double*)((byte*)tester + 304) = time;
        RaiseTesterPropertyChanged(tester, "State");
    }

    /// <summary>
    /// Example: a minimum of 500 and a maximum of 1500 give Next(500, 1501), so any value from 500
    /// to 1500. Random.Next throws when the maximum plus one is below the minimum.
    /// </summary>
    private static unsafe void BeginTrialDelay(MainDataModel.Tester* tester)
    {
        // The delay is drawn between minimum and maximum when it is random. Time runs on the
        // gyro samples, so the delay starts at the last sample.
        *(int*)((byte*)tester + 312) = IsTesterRandomDelayTime(tester) ? _random.Next(GetTesterRandomDelayTimeMinimum(tester), GetTesterRandomDelayTimeMaximum(tester) + 1) : GetTesterDelayTime(tester);
        SetTesterState(tester, TesterState.Delay, GetTesterLastTime(tester));
    }

    private static unsafe double GetTesterModeThreshold(MainDataModel.Tester* tester)
    {
        // Any mode other than AngularVelocity uses the acceleration threshold.
        return GetTesterTriggerMode(tester) == MainDataModel.TriggerValueMode.AngularVelocity ? GetTesterAngularVelocityThreshold(tester) : GetTesterAngularAccelerationThreshold(tester);
    }

    internal static unsafe void StartTest(MainDataModel.Tester* tester, int personalId)
    {
        lock (_testerLock)
        {
            MainDataModel* model = GetTesterOwner(tester);
            // The file gets the personal id and the current wall-clock time, and its axis field at
            // file offset 88 gets the tester's current axis.
            MainDataModel.File* file = CreateFile(model, personalId, DateTime.Now, null);
            *(MainDataModel.GyroAxis*)((byte*)file + 88) = GetTesterAxis(tester);
            int index = AddModelFile(model, file);
            // Copies the model entry's pair at the index AddModelFile returned into offset 296,
            // which GetTesterFile reads from then on.
            CopyFilePair((NativeObject*)((byte*)tester + 296), (NativeObject*)GetEntryAt(GetModelEntries(model), (uint)index));
            // Each test starts in Delay, so the first ring can appear only after one full delay
            // and then a threshold crossing.
            BeginTrialDelay(tester);
        }
    }

    /// <summary>
    /// Called for each gyro sample. It picks the velocity of the configured axis, derives
    /// acceleration, publishes the trigger value, and then advances at most one state per call.
    /// </summary>
    internal static unsafe void ProcessGyroInfo(MainDataModel.Tester* tester, MVUSBCAM_GYRO_INFO* gyroInfo)
    {
        lock (_testerLock)
        {
            byte* data = (byte*)tester;
            double time = gyroInfo->TimeStamp;
            MainDataModel.GyroAxis axis = GetTesterAxis(tester);
            double velocity = axis == MainDataModel.GyroAxis.X ? gyroInfo->AngularVelocityX : axis == MainDataModel.GyroAxis.Y ? gyroInfo->AngularVelocityY : gyroInfo->AngularVelocityZ;
            // The acceleration (deg/s^2) is taken against the previous sample.
            double elapsed = (time - GetTesterLastTime(tester)) / 1000d;
            // Example: velocity going from 30 to 50 with timestamps 20 apart gives elapsed 0.02
            // and acceleration 1000. An elapsed of 0 or less, as with a repeated timestamp, yields
            // 0 instead of a division by zero.
            double acceleration = elapsed > 0d ? (velocity - GetTesterLastValue(tester)) / elapsed : 0d;
            *(double*)(data + 280) = velocity;
            *(double*)(data + 288) = time;
            // In velocity mode the trigger value is the raw axis velocity, otherwise it is the
            // computed acceleration. It is stored at 80 and announced as Value on every sample,
            // whatever the state.
            double value = GetTesterTriggerMode(tester) == MainDataModel.TriggerValueMode.AngularVelocity ? velocity : acceleration;
            *(double*)(data + 80) = value;
            RaiseTesterPropertyChanged(tester, "Value");
            // Time since the last SetTesterState, in timestamp units.
            double stateTime = time - *(double*)(data + 304);
            switch (GetTesterState(tester))
            {
                case TesterState.Delay:
                    // Example: a delay of 1000 entered at time 5000 turns to Idle on the first
                    // sample at 6000 or later.
                    if (stateTime >= GetTesterTrialDelay(tester))
                    {
                        SetTesterState(tester, TesterState.Idle, time);
                    }
                    break;
                case TesterState.Idle:
                    // The absolute value is compared, so a turn in either direction can trip the
                    // threshold.
                    if (Math.Abs(value) >= GetTesterModeThreshold(tester))
                    {
                        // Any of the eight directions; 5 is None and is skipped.
                        int direction = _random.Next(1, 9);
                        *(MainDataModel.LandoltRingDirection*)(data + 232) = (MainDataModel.LandoltRingDirection)(direction < 5 ? direction : direction + 1);
                        *(MainDataModel.GyroDirection*)(data + 92) = velocity > 0d ? MainDataModel.GyroDirection.Positive : velocity < 0d ? MainDataModel.GyroDirection.Negative : MainDataModel.GyroDirection.None;
                        // Before this state change, the drawn 1..8 maps to 1..4 or to 6..9 (for
                        // example 5 becomes 6 and 8 becomes 9), and the gyro direction takes the
                        // sign of the velocity, not of the trigger value.
                        SetTesterState(tester, TesterState.ShowingLandoltRing, time);
                    }
                    break;
                case TesterState.ShowingLandoltRing:
                    // WaitingForAnswer has no case here, so only AnswerTest, FinishTest or
                    // CancelTest move the state out of it.
                    if (stateTime >= GetTesterIntervalTime(tester))
                    {
                        SetTesterState(tester, TesterState.WaitingForAnswer, time);
                    }
                    break;
            }
        }
    }

    internal static unsafe void AnswerTest(MainDataModel.Tester* tester, MainDataModel.LandoltRingDirection answer)
    {
        lock (_testerLock)
        {
            // Answers count only while the question is asked.
            if (GetTesterState(tester) != TesterState.WaitingForAnswer)
            {
                return;
            }
            // The result takes an 80-byte native allocation and snapshots the ring direction, the
            // answer, the gyro direction and every stimulus setting. The trial delay is read here,
            // before BeginTrialDelay replaces it, so the result keeps this trial's delay.
            MainDataModel.Result* result = InitializeResult((MainDataModel.Result*)@new(80u), GetTesterCurrentDirection(tester), answer, GetTesterDirection(tester), GetTesterTriggerMode(tester), GetTesterModeThreshold(tester), GetTesterTrialDelay(tester), GetTesterIntervalTime(tester), GetTesterLandoltRingSize(tester), GetTesterLandoltRingThickness(tester), GetTesterLandoltRingGapSize(tester), GetTesterLandoltRingColorRed(tester), GetTesterLandoltRingColorGreen(tester), GetTesterLandoltRingColorBlue(tester), GetTesterBackgroundColorRed(tester), GetTesterBackgroundColorGreen(tester), GetTesterBackgroundColorBlue(tester));
            AddFileResult(GetTesterFile(tester), result);
            BeginTrialDelay(tester);
        }
    }

    internal static unsafe void FinishTest(MainDataModel.Tester* tester)
    {
        lock (_testerLock)
        {
            // The file is saved before the pair at 296 is released, because GetTesterFile reads
            // the file pointer from that pair.
            SaveFile(GetTesterFile(tester));
            ReleasePair((int*)((byte*)tester + 296));
            SetTesterState(tester, TesterState.Finished, GetTesterLastTime(tester));
        }
    }

    internal static unsafe void CancelTest(MainDataModel.Tester* tester)
    {
        lock (_testerLock)
        {
            // The file leaves the model unsaved.
            RemoveModelFile(GetTesterOwner(tester), GetTesterFile(tester));
            ReleasePair((int*)((byte*)tester + 296));
            // Cancelling returns to Standby, while finishing ends in Finished.
            SetTesterState(tester, TesterState.Standby, GetTesterLastTime(tester));
        }
    }

    internal static unsafe void DestroyTester(MainDataModel.Tester* tester)
    {
        // The camera is closed before the lock is taken, so no gyro callback is left running or
        // waiting when the tester is freed.
        uint camera = GetTesterCamera(tester);
        if (camera != 0u)
        {
            MVUSBCAM_Close(camera);
        }
        lock (_testerLock)
        {
            ReleasePair((int*)((byte*)tester + 296));
            // Resets the first 40 bytes of the tester, read as a ChangeSourceBase, before the
            // memory is freed.
            ResetChangeSource((ChangeSourceBase*)tester);
            // Frees the tester as a 320-byte block; each field offset used in this file lies below
            // that size.
            delete(tester, 320u);
        }
    }
}
