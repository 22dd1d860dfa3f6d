/*
 * Exercises the native data model through Module1. Each test builds a model over its own temporary
 * folder and records its collection events, then checks loading experiment files, the trial state
 * machine fed by hand-made gyro samples, and saving, cancelling and exporting. Native pointers are
 * kept in 4-byte fields, so the tests read addresses with *(int*) and step from one result to the
 * next by 8 bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DynamicVisualAcuity.Core.DataModels;
using Xunit;

public unsafe class DataModelTests : IDisposable
{
    /// <summary>
    /// A unique folder for each instance keeps one test from loading another test's files.
    /// </summary>
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "dva-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Each event is recorded as "action oldIndex newIndex"; -1 marks an index that does not apply.
    /// </summary>
    private readonly List<string> _events = new List<string>();
    /// <summary>
    /// Dispose frees this model. CreateModel overwrites it, so a test that replaces the model must
    /// free the old one itself.
    /// </summary>
    private MainDataModel* _model;

    private MainDataModel* CreateModel()
    {
        // The 112-byte size must match the later delete, because on the mmap path freed blocks are
        // pooled by size.
        _model = Module1.InitializeMainDataModel((MainDataModel*)Module1.@new(112u), _folder);
        MainDataModelCollectionChangedEventHandler handler = (sender, action, oldIndex, newIndex) => _events.Add(action + " " + oldIndex + " " + newIndex);
        // The handler is attached before any load so the Clear and Add events are caught.
        Module1.SetHandler((std.NotifyBase*)_model, handler);
        return _model;
    }

    public void Dispose()
    {
        if (_model != null)
        {
            Module1.DestroyMainDataModel(_model);
            Module1.delete(_model, 112u);
        }
        Directory.Delete(_folder, true);
    }

    [Fact]
    public void LoadReadsEveryExperimentFileInNameOrder()
    {
        Directory.CreateDirectory(_folder);
        // The header line holds personal id 7, reference flag 1 and the date checked below; the
        // second line is one result row.
        File.WriteAllText(Path.Combine(_folder, "20260102030405.csv"), "7,1,2026-01-02 03:04:05\n8,8,1,0,360,1000,100,400,0.2,0.2,0,0,0,255,255,255\n");
        // A file with only a header line loads with an empty result list.
        File.WriteAllText(Path.Combine(_folder, "20250101000000.csv"), "3,0,2025-01-01 00:00:00\n");
        File.WriteAllText(Path.Combine(_folder, "notes.txt"), "not an experiment");
        var model = CreateModel();

        Module1.LoadMainDataModel(model);

        // Exactly two Adds after the Clear show that the .txt file was skipped; indices 0 and 1
        // follow name order.
        Assert.Equal(new[] { "Clear -1 -1", "Add -1 0", "Add -1 1" }, _events);
        var entries = Module1.GetModelEntries(model);
        // An entry begins with a 4-byte pointer to its File; index 0 holds the file whose name
        // sorts first.
        var older = (MainDataModel.File*)*(int*)Module1.GetEntryAt(entries, 0u);
        var newer = (MainDataModel.File*)*(int*)Module1.GetEntryAt(entries, 1u);
        Assert.Equal(3, Module1.GetFilePersonalId(older));
        Assert.False(Module1.IsFileReference(older));
        Assert.True(Module1.IsNodeVectorEmpty(Module1.GetFileResults(older)));
        Assert.Equal(7, Module1.GetFilePersonalId(newer));
        Assert.True(Module1.IsFileReference(newer));
        Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 5), Module1.GetFileDate(newer));
        var result = Module1.GetNodeResult((std.NativeResult*)*(int*)Module1.GetFileResults(newer));
        Assert.Equal(MainDataModel.LandoltRingDirection.Up, Module1.GetCorrectAnswer(result));
        Assert.Equal(255, Module1.GetBackgroundColorBlue(result));
    }

    /// <summary>
    /// Sets the Y axis, thresholds of 360 deg/s and 9000 deg/s², a fixed 1000 ms delay and a 100 ms
    /// interval; later asserts check that these values were stored.
    /// </summary>
    private static MainDataModel.Tester* SetUpTester(MainDataModel* model, MainDataModel.TriggerValueMode mode)
    {
        var tester = Module1.GetHolderTester(Module1.GetModelTesters(model));
        Module1.SetTesterGyroAxis(tester, MainDataModel.GyroAxis.Y);
        Module1.SetTesterTriggerValueMode(tester, mode);
        Module1.SetTesterAngularVelocityThreshold(tester, 360d);
        Module1.SetTesterAngularAccelerationThreshold(tester, 9000d);
        Module1.SetTesterRandomDelayTime(tester, false);
        Module1.SetTesterDelayTime(tester, 1000);
        Module1.SetTesterIntervalTime(tester, 100);
        Module1.SetTesterLandoltRingSize(tester, 400d);
        Module1.SetTesterBackgroundColorRed(tester, 255);
        return tester;
    }

    private static void Sample(MainDataModel.Tester* tester, double time, double angularVelocityY)
    {
        // X stays at 1000 deg/s, above the 360 threshold, so reading the wrong axis would break
        // the expected states. The tester is passed directly as the callback context.
        var gyroInfo = new MVUSBCAM_GYRO_INFO { TimeStamp = time, AngularVelocityX = 1000d, AngularVelocityY = angularVelocityY };
        Module1.OnGyroInfoReceived(&gyroInfo, tester, null);
    }

    [Fact]
    public void TestRunsTrialsOnGyroSamplesAndSavesTheAnswers()
    {
        var model = CreateModel();
        var tester = SetUpTester(model, MainDataModel.TriggerValueMode.AngularVelocity);
        var states = new List<TesterState>();
        CapturePropertyChangedEventHandler handler = (sender, propertyName) =>
        {
            if (Module1.ReadString(propertyName) == "State")
                states.Add(Module1.GetTesterState(sender));
        };
        Module1.SetHandler((std.NotifyBase*)tester, handler);

        Module1.StartTest(tester, 42);
        // This early answer adds no state change and no result: the states begin with Delay, and
        // only two results reload.
        Module1.AnswerTest(tester, MainDataModel.LandoltRingDirection.Up);
        // With the 1000 ms delay, 1000 reaches Idle. At 1050, 300 deg/s is under 360. At 1100, 400
        // deg/s shows the ring as Positive. By 1200, 100 ms later, the tester waits for the
        // answer.
        Sample(tester, 500d, 0d);
        Sample(tester, 1000d, 0d);
        Sample(tester, 1050d, 300d);
        Sample(tester, 1100d, 400d);
        Sample(tester, 1150d, 0d);
        Sample(tester, 1200d, 0d);
        var first = Module1.GetTesterCurrentDirection(tester);
        Module1.AnswerTest(tester, first);
        // 2200 is 1000 ms after the last sample, which ends the delay; -500 deg/s at 2300 triggers
        // in the Negative direction.
        Sample(tester, 2200d, 0d);
        Sample(tester, 2300d, -500d);
        Sample(tester, 2400d, 0d);
        var second = Module1.GetTesterCurrentDirection(tester);
        // Any direction other than the shown one is saved as a wrong answer.
        var wrong = second == MainDataModel.LandoltRingDirection.Up ? MainDataModel.LandoltRingDirection.Down : MainDataModel.LandoltRingDirection.Up;
        Module1.AnswerTest(tester, wrong);
        Module1.FinishTest(tester);

        Assert.Equal("Delay Idle ShowingLandoltRing WaitingForAnswer Delay Idle ShowingLandoltRing WaitingForAnswer Delay Finished", string.Join(" ", states));
        Assert.NotEqual(MainDataModel.LandoltRingDirection.None, first);
        // The model is destroyed here because CreateModel overwrites _model; the events are
        // cleared so only the reload's Clear and Add are compared.
        Module1.DestroyMainDataModel(model);
        Module1.delete(model, 112u);
        _events.Clear();
        model = CreateModel();
        Module1.LoadMainDataModel(model);
        Assert.Equal(new[] { "Clear -1 -1", "Add -1 0" }, _events);
        var file = (MainDataModel.File*)*(int*)Module1.GetEntryAt(Module1.GetModelEntries(model), 0u);
        Assert.Equal(42, Module1.GetFilePersonalId(file));
        var results = Module1.GetFileResults(file);
        Assert.Equal(2u, Module1.GetNodeVectorCount(results));
        var right = Module1.GetNodeResult((std.NativeResult*)*(int*)results);
        Assert.Equal(first, Module1.GetCorrectAnswer(right));
        Assert.Equal(first, Module1.GetAnswer(right));
        Assert.Equal(MainDataModel.GyroDirection.Positive, Module1.GetGyroDirection(right));
        Assert.Equal(360d, Module1.GetTriggerValueThreshold(right));
        Assert.Equal(1000, Module1.GetDelayTime(right));
        Assert.Equal(100, Module1.GetIntervalTime(right));
        Assert.Equal(400d, Module1.GetLandoltRingSize(right));
        Assert.Equal(255, Module1.GetBackgroundColorRed(right));
        // The second result lies 8 bytes after the first.
        var wrongResult = Module1.GetNodeResult((std.NativeResult*)(*(int*)results + 8));
        Assert.Equal(second, Module1.GetCorrectAnswer(wrongResult));
        Assert.Equal(wrong, Module1.GetAnswer(wrongResult));
        Assert.Equal(MainDataModel.GyroDirection.Negative, Module1.GetGyroDirection(wrongResult));
    }

    [Fact]
    public void AccelerationModeTriggersOnTheChangeOfAngularVelocity()
    {
        var model = CreateModel();
        var tester = SetUpTester(model, MainDataModel.TriggerValueMode.AngularAcceleration);
        Module1.StartTest(tester, 1);
        // The sample at 1000 ends the delay. Going from 0 to 50 deg/s in 10 ms is 5000 deg/s²,
        // under 9000, so the tester stays Idle.
        Sample(tester, 1000d, 0d);
        Sample(tester, 1010d, 50d);
        Assert.Equal(TesterState.Idle, Module1.GetTesterState(tester));

        // Going from 50 to 150 deg/s in 10 ms is 10000 deg/s², over 9000, so the ring shows and
        // 10000 becomes the value.
        Sample(tester, 1020d, 150d);

        Assert.Equal(TesterState.ShowingLandoltRing, Module1.GetTesterState(tester));
        Assert.Equal(10000d, Module1.GetTesterValue(tester), 6);
    }

    [Fact]
    public void RandomDelayIsDrawnBetweenMinimumAndMaximum()
    {
        var model = CreateModel();
        var tester = SetUpTester(model, MainDataModel.TriggerValueMode.AngularVelocity);
        // Equal minimum and maximum fix the draw at 250 ms, so the sample at 200 stays in Delay
        // and the one at 250 reaches Idle.
        Module1.SetTesterRandomDelayTime(tester, true);
        Module1.SetTesterRandomDelayTimeMinimum(tester, 250);
        Module1.SetTesterRandomDelayTimeMaximum(tester, 250);
        Module1.StartTest(tester, 1);
        Sample(tester, 200d, 0d);
        Assert.Equal(TesterState.Delay, Module1.GetTesterState(tester));

        Sample(tester, 250d, 0d);

        Assert.Equal(250, Module1.GetTesterTrialDelay(tester));
        Assert.Equal(TesterState.Idle, Module1.GetTesterState(tester));
    }

    [Fact]
    public void CancelRemovesTheUnsavedFile()
    {
        var model = CreateModel();
        var tester = SetUpTester(model, MainDataModel.TriggerValueMode.AngularVelocity);
        Module1.StartTest(tester, 5);
        Sample(tester, 1000d, 0d);

        Module1.CancelTest(tester);

        // No load ran, so the only events are the Add from StartTest and its Remove at index 0.
        Assert.Equal(new[] { "Add -1 0", "Remove 0 -1" }, _events);
        Assert.Equal(0u, Module1.GetEntryCount(Module1.GetModelEntries(model)));
        Assert.Equal(TesterState.Standby, Module1.GetTesterState(tester));
        Assert.Empty(Directory.GetFiles(_folder));
    }

    [Fact]
    public void FileChangesAreSavedAndExported()
    {
        var model = CreateModel();
        // The save name is the file's date and time as digits, year first, followed by .csv.
        var file = Module1.CreateFile(model, 3, new DateTime(2026, 5, 6, 7, 8, 9), null);
        Module1.AddModelFile(model, file);
        var names = new List<string>();
        FilePropertyChangedEventHandler handler = (sender, propertyName) => names.Add(Module1.ReadString(propertyName));
        Module1.SetHandler((std.NotifyBase*)file, handler);

        // Setting these updates the saved csv, whose content must match the export checked below.
        Module1.SetFilePersonalId(file, 12);
        Module1.SetFileReference(file, true);
        var exported = Path.Combine(_folder, "export.txt");
        Module1.ExportFile(file, exported);

        Assert.Equal(new[] { "PersonalId", "IsReference" }, names);
        Assert.Equal(new[] { Path.Combine(_folder, "20260506070809.csv"), exported }, Directory.GetFiles(_folder));
        // Export writes the same header line the saved file holds, with the reference flag written
        // as 1.
        Assert.Equal("12,1,2026-05-06 07:08:09" + Environment.NewLine, File.ReadAllText(exported));
        Assert.Equal(File.ReadAllText(exported), File.ReadAllText(Path.Combine(_folder, "20260506070809.csv")));
    }
}
