/*
 * Declares an enumeration of command kinds with no explicit values, so each member's underlying
 * integer is its zero-based position in the list.
 */
namespace IXRORA.Terminal.Models
{
    public enum TerminalCommandType
    {
        /// <summary>
        /// Network is 0; inserting, removing or reordering members shifts the integer of every
        /// member after that point.
        /// </summary>
        Network,
        NetwSerial,
        NetwVersion,
        SwVersion,
        SensorInfo,
        BoardInfo,
        CommNlInfo,
        StatusMonitorInfo,
        NodeInfo,
        FanCalib,
        CentralHumCtrlParaGet,
        CentralHumCtrlParaSet,
        NodeParaGet,
        NodeParaSet,
        FanParaGet,
        FanParaSet,
        NodeConfigGet,
        NodeConfigSet,
        IoParaGet,
        IoParaSet,
        NightBoostParaGet,
        NightBoostParaSet,
        ModbusParaGet,
        ModbusParaSet,
        FanCalibCfgParaGet,
        WeatherStationParaGet,
        FreezeProtectParaGet,
        SensorCtrlParaGet,
        SensorCtrlParaSet,
        FanPerformGet,
        SettingsParaGet,
        SettingsParaSet,
        FilterInfo,
        FreezeProtectInfo,
        TemperatureInfo,
        BypassInfo,
        FanInfo,
        FanCtrlInfo,
        Reset,
        NodeShow,
        NodeReset,
        /// <summary>
        /// CoreLogLevel, the last member, has the value 41.
        /// </summary>
        CoreLogLevel,
    }
}
