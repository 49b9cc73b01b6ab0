/*
 * Table-driven tests that build each terminal command from its type and space-separated arguments,
 * validate the arguments, run the command's parser on a canned reply and compare a text form of
 * the parsed values with an expected string. Expected strings list name=value pairs joined by ";
 * "; a leading number and colon marks a node, and a trailing [min:step:max] gives a parameter's
 * range. The theories are grouped by reply layout: identity blocks, pipe-separated network tables,
 * single readings, numbered parameter lists, set commands and rejected arguments.
 */
using IXRORA.Terminal.Models;

namespace IXRORA.Terminal.Tests;

/// <summary>
/// Each command family parses the reply layouts it accepts; replies arrive with CR LF line ends.
/// </summary>
public class CommandParseTests
{
    /// <summary>
    /// Builds the command, validates its arguments, parses the reply and returns its text form, so
    /// a bad argument throws before the reply is ever looked at.
    /// </summary>
    private static string Parse(TerminalCommandType type, string args, string reply)
    {
        // Splitting with RemoveEmptyEntries turns an empty argument string into no arguments at
        // all.
        var command = Fixture.Factory.CreateCommand(type, args.Split(' ', StringSplitOptions.RemoveEmptyEntries));
        command.ValidateArgs();
        // The inline replies are written with bare \n and are converted here.
        return Fixture.Show(command.ParseTerminalOutput(reply.ReplaceLineEndings("\r\n")));
    }

    /// <summary>
    /// BoardInfo writes each value under both a board name and a general name; SwVersion takes the
    /// product id from the first dotted part, 17000 from 17000.2.5.1, and repeats both values under
    /// node 1.
    /// </summary>
    [Theory]
    [InlineData(TerminalCommandType.BoardInfo, "", "BOARD INFO\nSubType: 1\nBoard Serial : RS2511050017\nDUCO Serial: P1020\nWifi key: k17",
        "General.Board.BoxSubType=1; General.SubType=1; General.Board.SerialBoardBox=RS2511050017; General.SerialBoard=RS2511050017; " +
        "General.Board.SerialNornetixBox=P1020; General.SerialNornetix=P1020; General.Lan.WifiApKey=k17")]
    [InlineData(TerminalCommandType.SwVersion, "", "SW version : 17000.2.5.1",
        "General.Board.SwVersionBox=17000.2.5.1; General.Board.ProductIdBox=17000; 1:General.SwVersion=17000.2.5.1; 1:General.ProductId=17000")]
    [InlineData(TerminalCommandType.NodeInfo, "2", "NODE 2\nSerial board : RS21\nSw version : 17210.1.4.0\nBoot counter : 3",
        "General.SerialBoard=RS21; General.SwVersion=17210.1.4.0; General.BootCtr=3")]
    public void Identity(TerminalCommandType type, string args, string reply, string expected) =>
        Assert.Equal(expected, Parse(type, args, reply));

    /// <summary>
    /// Network columns are matched by header: the '-' target and the 'x' overlay cell give empty
    /// values, and E.0323.05 loses its dot as E0323.05. Padded headers and cells are trimmed, and a
    /// '-' serial gives an empty value. CommNlInfo reads hex 0x3C and 0x41 as 60 and 65, with the
    /// bracketed 1 as the hop count. Only status rows typed warning yield an error, 0131 giving
    /// W0131.
    /// </summary>
    [Theory]
    [InlineData(TerminalCommandType.Network, "", "node|netw|addr|sub|type|-|comm|par|asso|-|state|remt|tgt|-|pos|sens|ovrl|-|-|-|-|-|err\n" +
        "52|VIRT|3|1|UC|0|2|1|0|0|MAN1|15|-|0|50|30|x|0|0|0|0|0|E.0323.05",
        "52:General.NetworkType=VIRT; 52:General.Addr=3; 52:General.SubAddr=1; 52:General.Type=PERILEX; 52:NetworkNornetix.CommErrorCtr=2; " +
        "52:General.Parent=1; 52:General.Asso=0; 52:Ventilation.State=MAN1; 52:Ventilation.TimeStateRemain=15; 52:Ventilation.FlowLvlTgt=; " +
        "52:Ventilation.Pos=50; 52:Ventilation.FlowLvlReqSensor=30; 52:Ventilation.FlowLvlOvrl=; 52:Diag.Errors=E0323.05")]
    [InlineData(TerminalCommandType.NetwSerial, "", "id|  sb|        type\n1|RS17|BOX\n2|  -|UCCO2", "1:General.SerialBoard=RS17; 2:General.SerialBoard=")]
    [InlineData(TerminalCommandType.NetwVersion, "", "id|  sw |        type\n3|17220.1.3.2|UCRH", "3:General.SwVersion=17220.1.3.2")]
    [InlineData(TerminalCommandType.CommNlInfo, "", "COMM NL INFO\nNL Network     :\n2 - 0x3C ( 1 - 0x41 )",
        "2:NetworkNornetix.RssiN2M=60; 2:NetworkNornetix.RssiN2H=65; 2:NetworkNornetix.HopRf=1")]
    [InlineData(TerminalCommandType.StatusMonitorInfo, "", "nr|node|code|count|type\n1|1|0131|1|warning\n2|1|0200|1|-", "Diag.Errors=W0131")]
    public void NetworkTables(TerminalCommandType type, string args, string reply, string expected) =>
        Assert.Equal(expected, Parse(type, args, reply));

    /// <summary>
    /// FanCtrlInfo keeps the second number of each pair, 1200 from 1210 1200, and reads the second
    /// pwm line's levels past the ---; an empty WeatherStationParaGet reply still gives SubType 2.
    /// </summary>
    [Theory]
    [InlineData(TerminalCommandType.TemperatureInfo, "", "- SENSOR ETA: 21.5\n- SENSOR ODA: -3.5", "Ventilation.Sensor.TempEta=21.5; Ventilation.Sensor.TempOda=-3.5")]
    [InlineData(TerminalCommandType.FanInfo, "", "FanSpeed Exhaust:\n - Actual : 1200\nFanSpeed Supply:\n - Actual : 1150",
        "Ventilation.Fan.SpeedEha=1200; Ventilation.Fan.SpeedSup=1150")]
    [InlineData(TerminalCommandType.FanCtrlInfo, "", "act filt rpm: 1210 1200 | 1160 1150\nfb filt dPa: 85 Pa | 90 Pa\nfan com dPa: 88 Pa | 92 Pa\n" +
        "pwm perc: 40 41% | 38 39%\npwm perc: --- 45 % | 44 %",
        "Ventilation.Fan.SpeedEha=1200; Ventilation.Fan.SpeedSup=1150; Ventilation.Fan.PressEha=85; Ventilation.Fan.PressSup=90; " +
        "Ventilation.Fan.PressEhaTgt=88; Ventilation.Fan.PressSupTgt=92; Ventilation.Fan.PwmEha=41; Ventilation.Fan.PwmSup=39; " +
        "Ventilation.Fan.PwmLvlEha=45; Ventilation.Fan.PwmLvlSup=44")]
    [InlineData(TerminalCommandType.BypassInfo, "", "- Bypass position : 10\nTempReq 21", "HeatRecovery.Bypass.Pos=10; HeatRecovery.Bypass.TempSupTgt=21")]
    [InlineData(TerminalCommandType.FilterInfo, "", "Remaining lifetime : 120", "HeatRecovery.General.TimeFilterRemain=120")]
    [InlineData(TerminalCommandType.FreezeProtectInfo, "", "State : HEATING\nHeater level : 40", "HeatRecovery.ProtectFrost.State=1; HeatRecovery.ProtectFrost.LvlHeaterOda=40")]
    [InlineData(TerminalCommandType.FanPerformGet, "", "Press Total : 120\nPress Out : 80\nPress Valve 1 : 25\nPower Max : 60",
        "Ventilation.Calibration.PressDeltaTotal=120; Ventilation.Calibration.PressEha=80; Ventilation.Calibration.PressEtaZone0=25; General.Power.PowerMax=60")]
    [InlineData(TerminalCommandType.SensorInfo, "UCCO2 2 IAV", "SENSOR INFO NODE 2\nTemp : 208\nCo2 : 650", "Sensor.Temp=208; Sensor.Co2=650")]
    [InlineData(TerminalCommandType.WeatherStationParaGet, "", "0. CONFIGURATION : 3", "General.SubType=3")]
    [InlineData(TerminalCommandType.WeatherStationParaGet, "", "", "General.SubType=2")]
    public void Readings(TerminalCommandType type, string args, string reply, string expected) =>
        Assert.Equal(expected, Parse(type, args, reply));

    /// <summary>
    /// Numbered lines with an unknown name are skipped (9. OTHER, 2. FLOW 1, 8. OTHER). A range in
    /// the reply is kept; without one a fixed range is supplied, such as [0:1:60] for the night
    /// boost temperature, and some lone values v get [v:0:v]. Text is converted: TRUE gives 1,
    /// NOVEMBER gives 11, 22:00 gives 1320 minutes (22 × 60), and Modbus [1-253] becomes [1:1:253],
    /// with baud rate and parity read as the number before '&lt;'.
    /// </summary>
    [Theory]
    [InlineData(TerminalCommandType.FanParaGet, "", "1. CALIBRATION VALID: TRUE\n2. FLOW LEVEL 1: 100 m3/h [10:5:400]\n9. OTHER: 5 [0:1:9]\n12. Q OUT 250 [50:5:400]",
        "Ventilation.Calibration.Valid=1[1:0:1]; Ventilation.Ctrl.FlowLvlMan1=100[10:5:400]; Ventilation.Calibration.FlowEhaCfg=250[50:5:400]")]
    [InlineData(TerminalCommandType.FanCalibCfgParaGet, "", "1100. Press eha 150Pa [50:1:300]\n4201. Press sup zone4 10Pa [0:1:50]\n2. FLOW 1 [0:1:2]",
        "Ventilation.Calibration.PressEhaCfg=150[50:1:300]; Ventilation.Calibration.PressSupCfgZone4=10[0:1:50]")]
    [InlineData(TerminalCommandType.FanCalib, "", "man_1 | man_2 | man_3\n30 (pct) | 55 (pct) | 80 (pct)",
        "Ventilation.Calibration.PwmLvlMan1=30[30:0:30]; Ventilation.Calibration.PwmLvlMan2=55[55:0:55]; Ventilation.Calibration.PwmLvlMan3=80[80:0:80]")]
    [InlineData(TerminalCommandType.CentralHumCtrlParaGet, "", "2. RH SETPOINT: 6500 % [3000:100:9000]\n8. OTHER: 1 % [0:1:2]", "Sensor.RhSetPoint=6500[3000:100:9000]")]
    [InlineData(TerminalCommandType.NightBoostParaGet, "", "1. ENABLE 1 [0:1:1]\n2. TEMPERATURE SETPOINT      : 24\n4. STOP MONTH : NOVEMBER\n" +
        "5. START TIME : 22:00\n6. TIME STOP 6 ( 6u00) [0:1:23]\n7. CUTOFF REQUEST : 50 [10:5:100]",
        "NightBoost.General.Enable=1[0:1:1]; NightBoost.General.TempStart=24[0:1:60]; NightBoost.General.MonthStop=11[1:1:12]; " +
        "NightBoost.General.TimeStart=1320[0:1:1439]; NightBoost.General.TimeStop=6[0:1:23]; NightBoost.General.FlowLvlReqMax=50[10:5:100]")]
    [InlineData(TerminalCommandType.NightBoostParaGet, "", "7. CUTOFF REQUEST            : 50", "NightBoost.General.FlowLvlReqMax=50[10:5:100]")]
    [InlineData(TerminalCommandType.ModbusParaGet, "", "Now, The Parameters of RS485 Type are:\n0.  ADDRESS    : 7    [1-253]\n1.  OFFFSET    : 1    [0-1]\n" +
        "2.  BAUDRATE   : 9600 [bps] 2<0:2400,1:4800,2:9600,3:19200,4:38400,5:57600,6:115200>\n" +
        "3.  PARITY     : ON and 1<0:OddParity,1:EvenParity> [Note:StopBit=1=>ON; StopBit=2=>None]\n4.  STOPBIT    : 1 [1-2]",
        "General.Modbus.Addr=7[1:1:253]; General.Modbus.Offset=1[0:1:1]; General.Modbus.Speed=2[0:1:6]; General.Modbus.Parity=1[0:1:1]; General.Modbus.StopBits=1[1:1:2]")]
    [InlineData(TerminalCommandType.ModbusParaGet, "", "2.  BAUDRATE   : 9600 [bps] 0<2400,1:4800,2:9600,3:19200,4:38400,5:57600,6:115200>\n" +
        "3.  PARITY     : ON and 0<0:OddParity,1:EvenParity> [Note:StopBit=1=>ON; StopBit=2=>None]", "General.Modbus.Speed=0[0:1:6]; General.Modbus.Parity=0[0:1:1]")]
    [InlineData(TerminalCommandType.SettingsParaGet, "", "1. INSTALL COMPLETE : 1\n3. COUNTRY : 32", "General.Setup.Complete=1[1:0:1]; General.Setup.Country=32[32:0:32]")]
    [InlineData(TerminalCommandType.FreezeProtectParaGet, "", "1. HEATER EXTERNAL PRESENT : TRUE", "HeatRecovery.ProtectFrost.HeaterOdaExtPresent=1[0:1:1]")]
    [InlineData(TerminalCommandType.SensorCtrlParaGet, "2", "3. CO2 SETPOINT : 800 ppm [400:50:2000]", "Sensor.Co2SetPoint=800[400:50:2000]")]
    [InlineData(TerminalCommandType.NodeParaGet, "2 3", "3. CO2 : 650", "Sensor.Co2=650")]
    [InlineData(TerminalCommandType.IoParaGet, "", "*) IO PARAMETERS\n0. MODBUS ADDRESS : 1 [1:1:253]\n6. LAN STATIC IP : 0.0.0.0",
        "General.Modbus.Addr=1[1:1:253]; General.Lan.StaticIp=0.0.0.0")]
    public void ParameterTables(TerminalCommandType type, string args, string reply, string expected) =>
        Assert.Equal(expected, Parse(type, args, reply));

    [Theory]
    [InlineData(TerminalCommandType.CentralHumCtrlParaSet, "2 6000")]
    [InlineData(TerminalCommandType.NightBoostParaSet, "1 1")]
    [InlineData(TerminalCommandType.ModbusParaSet, "7 1")]
    [InlineData(TerminalCommandType.SensorCtrlParaSet, "2 3 800")]
    [InlineData(TerminalCommandType.FanParaSet, "2 120")]
    [InlineData(TerminalCommandType.SettingsParaSet, "nightboost 1 1")]
    [InlineData(TerminalCommandType.NodeShow, "2 1")]
    [InlineData(TerminalCommandType.NodeReset, "2")]
    public void SetCommands_SucceedOnlyOnDone(TerminalCommandType type, string args)
    {
        // Only the done reply parses, to an empty text; any other reply, such as an error line,
        // throws InvalidOperationException.
        Assert.Equal("", Parse(type, args, "Fin,Command to setParas done."));
        Assert.Throws<InvalidOperationException>(() => Parse(type, args, "Error: 9000 is out of range"));
    }

    /// <summary>
    /// An out-of-range (99), non-numeric (x) or missing argument throws ArgumentException from
    /// ValidateArgs, before the reply is parsed.
    /// </summary>
    [Theory]
    [InlineData(TerminalCommandType.CentralHumCtrlParaSet, "99 1")]
    [InlineData(TerminalCommandType.NightBoostParaSet, "x 1")]
    [InlineData(TerminalCommandType.ModbusParaSet, "7")]
    public void ValidateArgs_RefusesArgumentsThatDoNotFit(TerminalCommandType type, string args) =>
        Assert.Throws<ArgumentException>(() => Parse(type, args, "Done"));
}
