/*
 * Checks the command factory that Fixture builds from the app's embedded configuration. The tests
 * check four things: which command types it can build, how a module, sub-module and parameter
 * triple maps to a set command and that parameter's id and module, how supported names are matched
 * per segment, and how serial ports are listed from a by-id directory. All tests share one static
 * factory, so their expectations follow that configuration.
 */
using IXRORA.Terminal.Factories;
using IXRORA.Terminal.Models;

namespace IXRORA.Terminal.Tests;

public class FactoryTests
{
    [Fact]
    public void CreateCommand_BuildsEveryTypeThatHasACommandClass()
    {
        var unsupported = new List<TerminalCommandType>();
        foreach (var type in Enum.GetValues<TerminalCommandType>())
        {
            try
            {
                // Every type gets the same two arguments; only the type and name of the built
                // command are checked, not the arguments.
                var command = Fixture.Factory.CreateCommand(type, [2, 1]);
                Assert.Equal(type, command.TerminalCommandType);
                // The command name must be the enum name in lower case, for example FanParaSet
                // becomes "fanparaset".
                Assert.Equal(type.ToString().ToLowerInvariant(), command.CommandName);
            }
            catch (NotSupportedException)
            {
                unsupported.Add(type);
            }
        }

        // The list follows Enum.GetValues order, so reordering the enum or adding a class for one
        // of these three types changes this expectation.
        Assert.Equal([TerminalCommandType.NodeParaSet, TerminalCommandType.NodeConfigGet, TerminalCommandType.NodeConfigSet], unsupported);
    }

    [Theory]
    [InlineData("Ventilation", "Ctrl", "FlowLvlMan2", TerminalCommandType.FanParaSet, 3, null)]
    [InlineData("NightBoost", "General", "TimeStart", TerminalCommandType.SettingsParaSet, 5, "nightboost")]
    [InlineData("General", "Lan", "StaticIp", TerminalCommandType.IoParaSet, 6, "1")]
    public void SystemUpdate_FindsTheSetCommandAndTheParameterOnTheUnit(string module, string subModule, string parameter,
        TerminalCommandType expectedType, int expectedId, string? expectedModule)
    {
        var type = Fixture.Factory.GetSystemUpdateCommandType(module, subModule, parameter);
        // The API parameter key joins the three parts with dots, for example
        // "Ventilation.Ctrl.FlowLvlMan2".
        var config = Fixture.Factory.GetCommandParameterConfig(type, $"{module}.{subModule}.{parameter}");

        Assert.Equal(expectedType, type);
        // A null config turns into a null id, which fails against the expected integer.
        Assert.Equal(expectedId, config?.Id);
        Assert.Equal(expectedModule, config?.Module);
    }

    [Fact]
    public void SystemUpdate_OfAParameterNoSetCommandServes_GivesNoSetCommand()
    {
        // The enum's default value is what the factory returns when no set command covers the
        // parameter.
        Assert.Equal(default, Fixture.Factory.GetSystemUpdateCommandType("General", "Board", "BoxSubType"));
        Assert.Null(Fixture.Factory.GetCommandParameterId(TerminalCommandType.NodeParaGet, "Sensor.Voc"));
    }

    [Theory]
    [InlineData("NightBoost", "General", "Enable", true)]
    [InlineData("General", "Board", "Addr", false)]
    public void SupportedNames_AreMatchedBySegment(string module, string subModule, string parameter, bool expected)
    {
        // This command is built without arguments, and every check below is made on it.
        var command = Fixture.Factory.CreateCommand(TerminalCommandType.NightBoostParaGet);

        Assert.Equal(expected, command.IsSupportedModule(module));
        Assert.Equal(expected, command.IsSupportedSubModule(subModule));
        Assert.Equal(expected, command.IsSupportedParameter(parameter));
        // The dotted name must agree with the three separate segment checks.
        Assert.Equal(expected, command.IsSupportedApiParameter($"{module}.{subModule}.{parameter}"));
    }

    [Fact]
    public void SerialPortInfo_ListsTheByIdLinks_FilteredByTheWhiteList()
    {
        // A temporary directory is passed as the by-id directory, and the two empty files act as
        // its entries.
        string byId = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(Path.Combine(byId, "usb-IXRORA_Ventilation_Unit-if00-port0"), "");
        File.WriteAllText(Path.Combine(byId, "usb-Other_Adapter-if00-port0"), "");

        // A null whitelist keeps every entry, and a directory that does not exist gives an empty
        // result instead of an exception.
        var all = SerialPortFactory.GetSerialPortInfo(null, byId);
        var kept = SerialPortFactory.GetSerialPortInfo(["IXRORA"], byId);
        var none = SerialPortFactory.GetSerialPortInfo(["IXRORA"], Path.Combine(byId, "missing"));

        Assert.Equal(2, all.Count);
        Assert.Equal("usb-IXRORA_Ventilation_Unit-if00-port0", kept.Single().Value);
        // The key is the full path and the value is the bare file name.
        Assert.Equal(Path.Combine(byId, "usb-IXRORA_Ventilation_Unit-if00-port0"), kept.Single().Key);
        Assert.Empty(none);
        Directory.Delete(byId, true);
    }
}
