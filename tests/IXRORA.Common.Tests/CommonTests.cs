/*
 * Unit tests for version parsing and ordering, the background task queue, dotted-key parameter
 * lookup and the JSON config loader. The queue test enqueues work before starting, lets one
 * failing item pass, stops, enqueues again while stopped and restarts, then checks that the
 * successful items ran in order. The config test points XDG_DATA_HOME at a new folder, because the
 * app data directory follows it, and clears it again in finally.
 */
using System.Reflection;
using IXRORA.Common;
using IXRORA.Common.Models;
using IXRORA.Common.TaskQueue;
using Microsoft.Extensions.Logging.Abstractions;

namespace IXRORA.Common.Tests;

public class CommonTests
{
    [Theory]
    [InlineData("1.2.3", "1.2.4", true)]
    [InlineData("2.0.0-beta", "1.9.9", false)]
    [InlineData("1.10.0", "1.9.0", false)]
    public void Revision_ParsesAndOrders(string version, string other, bool isLower)
    {
        // Worked cases: 1.10.0 ranks above 1.9.0 because the parts compare as numbers, not text.
        // 2.0.0-beta equals 2.0.0 because the suffix after the dash is left out. CompareTo answers
        // exactly −1 or 1 here, and "v1.2" is refused with ArgumentException.
        var revision = new Revision(version);
        Assert.Equal(isLower, revision.IsLowerVersionThan(new Revision(other)));
        Assert.Equal(!isLower, revision.IsHigherVersionThan(new Revision(other)));
        Assert.Equal(isLower ? -1 : 1, revision.CompareTo(new Revision(other)));
        Assert.Equal(new Revision(version.Split('-')[0]), revision);
        Assert.Throws<ArgumentException>(() => new Revision("v1.2"));
    }

    [Fact]
    public async Task TaskQueue_RunsInOrder_AndGoesOnAfterAFailureAndARestart()
    {
        var queue = new TaskQueue.TaskQueue(NullLogger<ITaskQueue>.Instance);
        var done = new List<int>();
        var finished = new TaskCompletionSource();
        await queue.EnqueueAsync(_ => { done.Add(1); return ValueTask.CompletedTask; }, default);
        // This item throws; the item after it still runs, so a failure stops only its own item.
        await queue.EnqueueAsync(_ => throw new InvalidOperationException("fails"), default);
        await queue.EnqueueAsync(_ => { done.Add(3); finished.SetResult(); return ValueTask.CompletedTask; }, default);

        // StartAsync runs until StopAsync, so it runs on the thread pool. Every wait is bounded to
        // ten seconds so a stuck queue fails the test instead of hanging it.
        var running = Task.Run(queue.StartAsync);
        await finished.Task.WaitAsync(TimeSpan.FromSeconds(10));
        await queue.StopAsync();
        await running.WaitAsync(TimeSpan.FromSeconds(10));

        // Work queued while stopped runs once the queue starts again.
        var restarted = new TaskCompletionSource();
        await queue.EnqueueAsync(_ => { done.Add(4); restarted.SetResult(); return ValueTask.CompletedTask; }, default);
        running = Task.Run(queue.StartAsync);
        await restarted.Task.WaitAsync(TimeSpan.FromSeconds(10));
        await queue.StopAsync();
        await running.WaitAsync(TimeSpan.FromSeconds(10));

        // 2 never appears because that item threw; 4 shows the restarted queue picked up work
        // queued while it was stopped.
        Assert.Equal([1, 3, 4], done);
    }

    [Fact]
    public void GetApiParameter_FindsDottedKeys_AndNullWhenAbsent()
    {
        // BoxName and BoxSubTypeName come from the constructor arguments, not the dictionary, yet
        // are found under General.Board as the asserts below show.
        var systemInfo = new SystemInfo("BOX", "SUB", "P1", null)
        {
            ["General"] = new() { ["Board"] = new InfoParameterSet { ["SwVersionBox"] = new InfoParameter("1.2.3") } }
        };
        var systemConfig = new SystemConfig
        {
            ["Ventilation"] = new() { ["Fan"] = new() { ["PwmLvlEha"] = new ConfigParameter(40L) { Min = 0, Max = 100, Inc = 5 } } }
        };
        var nodeInfo = new NodeInfo(2) { ["Sensor"] = new InfoParameterSet { ["Co2"] = new InfoParameter(650) } };
        var nodeConfig = new NodeConfig(2) { ["Co2SetPoint"] = new ConfigParameter(800L) { Max = 2000 } };

        Assert.Equal("1.2.3", systemInfo.GetApiParameter("General.Board.SwVersionBox")?.Value);
        Assert.Equal("BOX", systemInfo.GetApiParameter("General.Board.BoxName")?.Value);
        Assert.Equal("SUB", systemInfo.GetApiParameter("General.Board.BoxSubTypeName")?.Value);
        var fan = systemConfig.GetApiParameter("Ventilation.Fan.PwmLvlEha");
        Assert.Equal((40L, 0L, 100L, 5L), (fan?.Value, fan?.Min, fan?.Max, fan?.Inc));
        Assert.Equal(650, nodeInfo.GetApiParameter("Sensor.Co2")?.Value);
        Assert.Equal(2000L, nodeConfig.GetApiParameter("Co2SetPoint")?.Max);

        Assert.Null(systemInfo.GetApiParameter("General.Board.Missing"));
        // A key that names a parameter set rather than a parameter answers null, just like a
        // missing key.
        Assert.Null(systemInfo.GetApiParameter("General.Board"));
        Assert.Null(systemConfig.GetApiParameter("Ventilation.Fan.PwmSup"));
        Assert.Null(nodeInfo.GetApiParameter("Sensor.Rh"));
        Assert.Null(nodeConfig.GetApiParameter("RhSetPoint"));
    }

    [Fact]
    public void JsonConfigFactory_PrefersAppDataFile_ElseEmbedded_ElseThrows()
    {
        var assembly = typeof(GlobalConstants).Assembly;
        var dataHome = Directory.CreateTempSubdirectory().FullName;
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
        try
        {
            // With no file in the new data folder, the value comes from the assembly's embedded
            // GlobalConfig.json.
            Assert.Equal("dev", JsonConfigFactory.GetGlobalConfig(assembly, "GlobalConfig.json")["Environment"]);

            Directory.CreateDirectory(GlobalConstants.AppDataDirectory);
            // A file of the same name in the app data directory wins over the embedded one.
            File.WriteAllText(Path.Combine(GlobalConstants.AppDataDirectory, "GlobalConfig.json"), """{ "Environment": "tst" }""");
            Assert.Equal("tst", JsonConfigFactory.GetGlobalConfig(assembly, "GlobalConfig.json")["Environment"]);

            // Neither a file nor an embedded resource under this name: InvalidDataException.
            Assert.Throws<InvalidDataException>(() => JsonConfigFactory.GetGlobalConfig(assembly, "Missing.json"));
        }
        finally
        {
            // Setting null removes the variable, even when an assertion failed, so later tests in
            // the process do not read this folder.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
        }
    }
}
