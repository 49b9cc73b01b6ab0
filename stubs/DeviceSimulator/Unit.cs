// Stands in for the ventilation unit behind the serial port: an in-memory box with a CO2 sensor, a
// humidity sensor and a valve, answering each terminal command from its current state in the reply
// formats the command parsers of IXRORA.Terminal read. Set commands change the state and answer
// "Done".
using System.Globalization;

namespace DeviceSimulator;

/// <summary>One parameter of the unit, with the range the unit reports for it (none when Min is null).</summary>
class Setting(string label, object value, string unit = "", long? min = null, long? inc = null, long? max = null)
{
    public string Label = label;
    public object Value = value;
    public string Unit = unit;
    public long? Min = min, Inc = inc, Max = max;
    public string Range => Min is null ? "" : $" [{Min}:{Inc}:{Max}]";
}

class Node(int id, string network, int addr, string type, int subType, string serial, string swVersion)
{
    public int Id = id, Addr = addr, SubType = subType, Parent = id == 1 ? 0 : 1, Asso = 0, CommErrors = 0;
    public string Network = network, Type = type, Serial = serial, SwVersion = swVersion, State = "AUTO";
    public int TimeRemain = 0, FlowTgt = 20, Pos, FlowReqSensor, FlowOvrl = 0, Hops = 1, RssiN2M, RssiN2H, WeekCtr = 12, BootCtr = 3;
    public bool Identify;
    /// <summary>Terminal error codes, e.g. "E.0323.05"; the network table shows the first.</summary>
    public List<string> Errors = [];
    /// <summary>Readings by label: Temp (0.1 °C), Rh (%), Co2 (ppm).</summary>
    public Dictionary<string, long> Sensors = [];
    /// <summary>Sensor control settings by id (2 RhSetPoint, 3 Co2SetPoint, 4 RhDetMode, 5 TempDepEnable).</summary>
    public Dictionary<int, Setting> SensorCtrl = [];
}

class Unit
{
    public int ProductId = 17000, SubType = 1;
    public string Revision = "2.5.1", BoxSerial = "P102030-251105-017", BoardSerial = "RS2511050017", WifiKey = "standin17", LogLevel = "0";
    public List<(string Code, string Type)> BoxErrors = [("0131", "WARNING")];
    public double TempEta = 21.5, TempEha = 12.0, TempOda = 8.5, TempSup = 19.5;
    public long SpeedEha = 1200, SpeedSup = 1150, PressEha = 85, PressSup = 90, PressEhaTgt = 88, PressSupTgt = 92,
        PwmEha = 41, PwmSup = 39, PwmLvlEha = 45, PwmLvlSup = 44, BypassPos = 0, BypassTemp = 21, FilterDays = 120, HeaterLevel = 0,
        PressTotal = 120, PressOut = 80, PowerNow = 35, PowerAvg = 30, PowerMax = 60, WeatherStationSubType = 2;
    public string FrostState = "INACTIVE";
    public long[] ManLevels = [30, 55, 80];
    public DateTime BootTime = DateTime.UtcNow;

    public List<Node> Nodes =
    [
        new(1, "VIRT", 1, "BOX", 1, "RS2511050017", "17000.2.5.1") { Sensors = { ["Temp"] = 215, ["Rh"] = 45 },
            SensorCtrl = { [2] = new("RH SETPOINT", 65L, "%", 30, 5, 90), [4] = new("RH DETECTION MODE", 1L, "-", 0, 1, 2) } },
        new(2, "RF", 2, "UCCO2", 1, "RS2511050021", "17210.1.4.0") { RssiN2M = 0x3C, RssiN2H = 0x41, FlowReqSensor = 30,
            Sensors = { ["Temp"] = 208, ["Co2"] = 650 },
            SensorCtrl = { [3] = new("CO2 SETPOINT", 800L, "ppm", 400, 50, 2000), [5] = new("TEMP DEPENDENT", 0L, "-", 0, 1, 1) } },
        new(3, "RF", 3, "UCRH", 1, "RS2511050022", "17220.1.3.2") { RssiN2M = 0x44, RssiN2H = 0x47, FlowReqSensor = 10,
            Sensors = { ["Temp"] = 212, ["Rh"] = 52 },
            SensorCtrl = { [2] = new("RH SETPOINT", 70L, "%", 30, 5, 90), [4] = new("RH DETECTION MODE", 1L, "-", 0, 1, 2),
                [5] = new("TEMP DEPENDENT", 1L, "-", 0, 1, 1) } },
        new(4, "WI", 1, "VLV", 0, "RS2511050023", "17300.2.0.1") { Pos = 50, Errors = { "E.0323.05" } },
    ];

    /// <summary>Parameter tables by module; fanparaset, ioparaset, ... write to theirs, settingsparaset names the module.</summary>
    public Dictionary<string, Dictionary<int, Setting>> Tables = new()
    {
        ["fan"] = new()
        {
            [1] = new("CALIBRATION VALID", "TRUE"),
            [2] = new("FLOW LEVEL 1", 100L, "m3/h", 10, 5, 400),
            [3] = new("FLOW LEVEL 2", 200L, "m3/h", 10, 5, 400),
            [4] = new("FLOW LEVEL 3", 300L, "m3/h", 10, 5, 400),
            [1100] = new("Press eha", 150L, "Pa", 50, 1, 300),
            [1101] = new("Flow eha", 250L, "m3h", 50, 5, 400),
            [1200] = new("Press sup zone1", 140L, "Pa", 50, 1, 300),
            [1201] = new("Flow sup zone1", 240L, "m3h", 50, 5, 400),
        },
        ["centralhumctrl"] = new()
        {
            [1] = new("WARM BLOW TEMP", 18L, "C", 10, 1, 30),
            [2] = new("RH SETPOINT", 6500L, "%", 3000, 100, 9000),
            [3] = new("CO2 SETPOINT", 800L, "ppm", 400, 50, 2000),
            [4] = new("RH DETECTION MODE", 1L, "-", 0, 1, 2),
            [5] = new("TEMP DEPENDENT", 0L, "-", 0, 1, 1),
        },
        ["settings"] = new()
        {
            [1] = new("INSTALL COMPLETE", 1L, "", 0, 1, 1),
            [2] = new("LANGUAGE", 1L, "", 0, 1, 20),
            [3] = new("COUNTRY", 32L, "", 0, 1, 999),
        },
        ["freezeprotect"] = new() { [8] = new("HEATER EXTERNAL PRESENT", 0L, "", 0, 1, 1) },
        ["nightboost"] = new()
        {
            [1] = new("ENABLE", 0L, "", 0, 1, 1),
            [2] = new("TEMP START", 24L, "C", 15, 1, 35),
            [3] = new("MONTH START", 5L, "", 1, 1, 12),
            [4] = new("MONTH STOP", 9L, "", 1, 1, 12),
            [5] = new("TIME START", 22L, "", 0, 1, 23),
            [6] = new("TIME STOP", 6L, "", 0, 1, 23),
            [7] = new("CUTOFF REQUEST", 50L, "%", 0, 5, 100),
        },
        ["io"] = new()
        {
            [0] = new("MODBUS ADDRESS", 1L, "", 1, 1, 253),
            [1] = new("MODBUS OFFSET", 0L, "", 0, 1, 1),
            [2] = new("MODBUS SPEED", 2L, "", 0, 1, 6),
            [3] = new("MODBUS PARITY", 0L, "", 0, 1, 1),
            [4] = new("MODBUS STOPBITS", 1L, "", 1, 1, 2),
            [5] = new("LAN DHCP", 1L, "", 0, 1, 1),
            [6] = new("LAN STATIC IP", "0.0.0.0"),
            [7] = new("LAN STATIC NETMASK", "255.255.255.0"),
            [8] = new("LAN STATIC GATEWAY", "0.0.0.0"),
            [9] = new("LAN IP", "0.0.0.0"),
            [10] = new("LAN GATEWAY", "0.0.0.0"),
            [11] = new("LAN MAC", "02:00:00:00:00:01"),
            [12] = new("PRODUCT ID COMM", 17050L),
            [13] = new("SW VERSION COMM", "17050.1.0.2"),
            [14] = new("UPTIME", 0L),
            [15] = new("SERIAL BOARD COMM", "RS2511050019"),
        },
    };

    /// <summary>NodeParaGet ids and the reading each reports.</summary>
    static readonly Dictionary<int, string> NodeParas = new() { [1] = "SUBTYPE", [2] = "Temp", [3] = "Co2", [4] = "Rh" };

    static readonly int[] Bauds = [2400, 4800, 9600, 19200, 38400, 57600, 115200];

    /// <summary>The reply lines (without the closing prompt) to one command line.</summary>
    public string Answer(string commandLine)
    {
        string[] words = commandLine.Split(' ');
        string[] a = words[1..];
        try
        {
            return words[0] switch
            {
                "boardinfo" => $"BOARD INFO\nSubType: {SubType}\nBoard Serial : {BoardSerial}\nDUCO Serial: {BoxSerial}\nWifi key: {WifiKey}",
                "swversion" => $"SW version : {ProductId}.{Revision}",
                "network" => "node|netw|addr|sub|type|-|comm|par|asso|-|state|remt|tgt|-|pos|sens|ovrl|-|-|-|-|-|err\n" + string.Join("\n", Nodes.Select(n =>
                    $"{n.Id}|{n.Network}|{n.Addr}|0|{n.Type}|0|{n.CommErrors}|{n.Parent}|{n.Asso}|0|{n.State}|{n.TimeRemain}|{n.FlowTgt}|0|{n.Pos}|{n.FlowReqSensor}|{n.FlowOvrl}|0|0|0|0|0|{n.Errors.FirstOrDefault() ?? "-"}")),
                // Serials are only listed for associated nodes; nodeinfo gives the others.
                "netwserial" => "id|sb|type\n" + string.Join("\n", Nodes.Select(n => $"{n.Id}|{(n.Asso != 0 ? n.Serial : "-")}|{n.Type}")),
                "netwversion" => "id|sw|type\n" + string.Join("\n", Nodes.Select(n => $"{n.Id}|{n.SwVersion}|{n.Type}")),
                "commnlinfo" => "COMM NL INFO\nNL Network     :\n" + string.Join("\n", Nodes.Where(n => n.Network == "RF").Select(n =>
                    $"{n.Addr} - 0x{n.RssiN2M:X2} ( {n.Hops} - 0x{n.RssiN2H:X2} )")),
                "statusmonitorinfo" => "nr|node|code|count|type\n" + string.Join("\n", BoxErrors.Select((e, i) => $"{i + 1}|1|{e.Code}|1|{e.Type}")),
                "temperatureinfo" => $"- SENSOR ETA: {T(TempEta)}\n- SENSOR EHA: {T(TempEha)}\n- SENSOR ODA: {T(TempOda)}\n- SENSOR SUP: {T(TempSup)}",
                "faninfo" => $"FanSpeed Exhaust:\n - Actual : {SpeedEha}\nFanSpeed Supply:\n - Actual : {SpeedSup}",
                "fanctrlinfo" => $"act filt rpm: {SpeedEha + 10} {SpeedEha} | {SpeedSup + 10} {SpeedSup}\nfb filt dPa: {PressEha} Pa | {PressSup} Pa\n" +
                    $"fan com dPa: {PressEhaTgt} Pa | {PressSupTgt} Pa\npwm perc: {PwmEha - 1} {PwmEha}% | {PwmSup - 1} {PwmSup}%\npwm perc: --- {PwmLvlEha} % | {PwmLvlSup} %",
                "bypassinfo" => $"- Bypass position : {BypassPos}\n- Requested temperature : {BypassTemp}",
                "filterinfo" => $"Remaining lifetime : {FilterDays}",
                "freezeprotectinfo" => $"State : {FrostState}\nHeater level : {HeaterLevel}",
                "fanperformget" => $"Press Total : {PressTotal}\nPress Out : {PressOut}\n" +
                    string.Join("\n", Nodes.Where(n => n.Type == "VLV").Select((n, i) => $"Press Valve {i + 1} : {n.Pos / 2}")) +
                    $"\nPower Now : {PowerNow}\nPower Avg : {PowerAvg}\nPower Max : {PowerMax}",
                "fancalib" => $"man_1 | man_2 | man_3\n{ManLevels[0]} (pct) | {ManLevels[1]} (pct) | {ManLevels[2]} (pct)",
                "fanparaget" => Lines("fan", (id, s) => id < 1000 ? $"{id}. {s.Label}: {s.Value}{(s.Unit == "" ? "" : " " + s.Unit)}{s.Range}" : null),
                "fancalibcfgparaget" => Lines("fan", (id, s) => id >= 1000 ? $"{id}. {s.Label} {s.Value}{s.Unit}{s.Range}" : null),
                "centralhumctrlparaget" => Lines("centralhumctrl", (id, s) => $"{id}. {s.Label}: {s.Value} {s.Unit}{s.Range}"),
                "settingsparaget" => Lines("settings", (id, s) => $"{id}. {s.Label} : {s.Value}"),
                "freezeprotectparaget" => Lines("freezeprotect", (id, s) => $"{id}. {s.Label} : {((long)s.Value == 1 ? "TRUE" : "FALSE")}"),
                "nightboostparaget" => Lines("nightboost", (id, s) =>
                    $"{id}. {s.Label} {s.Value}{s.Unit}{(s.Label.StartsWith("TIME") ? $" ({s.Value,2}u00)" : "")}{s.Range}"),
                "ioparaget" => Uptime() + Lines("io", (id, s) => $"{id}. {s.Label} : {s.Value}{s.Range}"),
                "modbusparaget" => Modbus(Tables["io"]),
                "weatherstationparaget" => $"0. CONFIGURATION : {WeatherStationSubType}",
                "sensorinfo" => $"SENSOR INFO NODE {a[1]}\n" + string.Join("\n", N(a[1]).Sensors.Select(r => $"{r.Key} : {r.Value}")),
                "nodeinfo" => NodeInfo(N(a[0])),
                "nodeparaget" => NodePara(N(a[0]), int.Parse(a[1])),
                "sensorctrlparaget" => string.Join("\n", N(a[0]).SensorCtrl.Select(p => $"{p.Key}. {p.Value.Label} : {p.Value.Value} {p.Value.Unit}{p.Value.Range}")),
                "sensorctrlparaset" => Set(N(a[0]).SensorCtrl, a[1], a[2]),
                "centralhumctrlparaset" => Set(Tables["centralhumctrl"], a[0], a[1]),
                "fanparaset" => Set(Tables["fan"], a[0], a[1]),
                "ioparaset" => Set(Tables["io"], a[^2], a[^1]),
                "modbusparaset" => Set(Tables["io"], a[0], a[1]),
                "nightboostparaset" => Set(Tables["nightboost"], a[0], a[1]),
                "settingsparaset" => Set(Tables[a[0]], a[1], a[2]),
                "nodeshow" => Do(() => N(a[0]).Identify = int.Parse(a[1]) != 0),
                "nodereset" => Do(() => N(a[0]).BootCtr++),
                "coreloglevel" => Do(() => LogLevel = a[0]),
                "reset" => Do(() => BootTime = DateTime.UtcNow),
                _ => $"Unknown command: {words[0]}",
            };
        }
        catch (Exception e)
        {
            return $"Error: {e.Message}";
        }
    }

    static string T(double celsius) => celsius.ToString("0.0", CultureInfo.InvariantCulture);

    Node N(string id) => Nodes.SingleOrDefault(n => n.Id == int.Parse(id)) ?? throw new InvalidOperationException($"no node {id}");

    string Lines(string module, Func<int, Setting, string?> line) =>
        string.Join("\n", Tables[module].Select(p => line(p.Key, p.Value)).Where(l => l != null));

    string Uptime()
    {
        Tables["io"][14].Value = (long)(DateTime.UtcNow - BootTime).TotalSeconds;
        return "*) IO PARAMETERS\n";
    }

    static string Modbus(Dictionary<int, Setting> io) =>
        "Now, The Parameters of RS485 Type are:\n" +
        $"0.  ADDRESS    : {io[0].Value}    [1-253]\n" +
        $"1.  OFFFSET    : {io[1].Value}    [0-1]\n" +
        $"2.  BAUDRATE   : {Bauds[(long)io[2].Value]} [bps] {io[2].Value}<{string.Join(",", Bauds.Select((baud, i) => $"{i}:{baud}"))}>\n" +
        $"3.  PARITY     : {((long)io[4].Value == 1 ? "ON" : "NONE")} and {io[3].Value}<0:OddParity,1:EvenParity> [Note:StopBit=1=>ON; StopBit=2=>None]\n" +
        $"4.  STOPBIT    : {io[4].Value} [1-2]";

    static string NodeInfo(Node n) =>
        $"NODE {n.Id}\nSerial board : {n.Serial}\nSw version : {n.SwVersion}\nWeek counter : {n.WeekCtr}\nBoot counter : {n.BootCtr}";

    static string NodePara(Node n, int id)
    {
        string name = NodeParas[id];
        long value = id == 1 ? n.SubType : n.Sensors.TryGetValue(name, out long reading) ? reading
            : throw new InvalidOperationException($"node {n.Id} has no {name} reading");
        return $"{id}. {name.ToUpperInvariant()} : {value}";
    }

    /// <summary>Writes a value the way the unit does: known id, number in range, text for text values.</summary>
    static string Set(Dictionary<int, Setting> table, string id, string value)
    {
        Setting s = table[int.Parse(id)];
        if (s.Value is string) { s.Value = value; return "Done"; }
        long number = long.Parse(value);
        if (s.Min != null && (number < s.Min || number > s.Max))
            return $"Error: {number} is out of range [{s.Min}:{s.Max}]";
        s.Value = number;
        return "Done";
    }

    static string Do(Action action)
    {
        action();
        return "Done";
    }
}
