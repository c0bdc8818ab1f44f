/*
 * Exercises the extended SafeFileHandle DAO queues of the first steering wheel, triggered from the
 * inspector. Setting either public flag runs its test once on the next Update. One test queues a
 * single sleeping job; the other fills the unique replacement queue with repeated commands from
 * the main thread and from pool tasks. The queued jobs report through ErrorInformer, showing which
 * ones ran.
 */
using QuavaVex.Services;
using QuavaVex.Services.DAO;
using QuavaVex.RenroTorDevices.Devices.Wheel;
using QuavaVex.RenroTorDevices.Manager;
using System;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

public class UniqueReplacementQueueTestScript : MonoBehaviour
{
    private RenroTorSteeringWheel _steeringWheel = null;
    public bool runFunctionalityTest = false;
    public bool runDelayTest = false;

    public int delayTestSleepTime = 3000;

    SafeFileHandleDAOExtended daoExtended = null;

    void Update()
    {
        // Each flag is cleared before its test runs, so one toggle causes exactly one run.
        if (runFunctionalityTest)
        {
            runFunctionalityTest = false;
            TestUniqueReplacementQueue();
        }
        if (runDelayTest)
        {
            runDelayTest = false;
            TestDelayInRegularQueue();
        }
    }

    private void TestDelayInRegularQueue()
    {
        var steeringWheels = GlobalDeviceManager.GetAllDevicesOfType<RenroTorSteeringWheel>();
        _steeringWheel = steeringWheels.Count > 0 ? steeringWheels[0] : null;
        if (_steeringWheel == null)
            return;

        // The cast requires the wheel's DAO to be the extended type; the queued job blocks for
        // delayTestSleepTime milliseconds, 3000 by default.
        daoExtended = (SafeFileHandleDAOExtended)_steeringWheel.SafeFileHandleDAO;


        daoExtended.AddToQueue(() =>
        {
            Thread.Sleep(delayTestSleepTime);
        });
    }

    private void TestUniqueReplacementQueue()
    {

        var steeringWheels = GlobalDeviceManager.GetAllDevicesOfType<RenroTorSteeringWheel>();
        _steeringWheel = steeringWheels.Count > 0 ? steeringWheels[0] : null;
        if (_steeringWheel == null)
            return;

        daoExtended = (SafeFileHandleDAOExtended)_steeringWheel.SafeFileHandleDAO;

        // Two adds with the same command and callback, then four SetRpm adds with different data,
        // test what is kept when a command repeats.
        daoExtended.AddToUniqueReplacementQueue(UniqueReplacementQueueCommand.SetSimDataBufferFlag, TestMethodNoArgs);
        daoExtended.AddToUniqueReplacementQueue(UniqueReplacementQueueCommand.SetSimDataBufferFlag, TestMethodNoArgs);

        AddToQueueWithData(15969);
        AddToQueueWithData(9549);
        AddToQueueWithData(10000);
        AddToQueueWithData(5000);

        for (ushort i = 0; i < 10; i++)
        {
            // Drawn on the calling thread before Task.Run; the integer Range excludes its maximum,
            // so the delay is 0 to 4 ms.
            int rnd = UnityEngine.Random.Range(0, 5);
            // Copies the loop variable so each task captures its own value from 0 to 9 instead of
            // the shared counter.
            ushort i1 = i;
            Task.Run(() =>
            {
                Thread.Sleep(rnd);
                AddToQueueWithData(i1);
            });
        }

        _ = Task.Run(() =>
        {
            for (int i = 0; i < 10; i++)
            {
                Thread.Sleep(1);
            }
        });
    }

    void TestMethodNoArgs()
    {
        ErrorInformer.AddErrorMessage("Test method no args");
        return;
    }
    void AddToQueueWithData(ushort data)
    {
        // Each value is captured in its own closure; daoExtended must already be set by one of the
        // tests.
        daoExtended.AddToUniqueReplacementQueue(UniqueReplacementQueueCommand.SetRpm, () =>
        {
            TestMethodWithArgs(data);
        });
    }

    void TestMethodWithArgs(ushort data)
    {
        ErrorInformer.AddErrorMessage($"Test method with data: {data}");
    }
}
