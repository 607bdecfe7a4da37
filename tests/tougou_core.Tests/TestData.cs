/*
 * Gives each test instance a new temp data folder and publishes it in DEVICE_DATA_DIR; since that
 * variable is shared by the whole process, tests of the assembly run one at a time.
 */
using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace tougou_core.Tests
{
    /// <summary>Gives each test a new, empty device data folder.</summary>
    public abstract class DeviceDataTest
    {
        protected readonly string DataDir;

        protected DeviceDataTest()
        {
            DataDir = Path.Combine(Path.GetTempPath(), "tougou-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataDir);
            Environment.SetEnvironmentVariable("DEVICE_DATA_DIR", DataDir);
        }
    }
}
