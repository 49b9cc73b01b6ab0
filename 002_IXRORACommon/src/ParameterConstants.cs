/*
 * Names the dotted key strings for device parameters, grouped by area: Modbus, LAN, board,
 * network, ventilation, sensors, heat recovery, night boost and a few setpoints. Nothing here
 * holds state or runs logic. Every member is a compile-time const string, so its value is copied
 * into each caller at build time, and changing a value means rebuilding those callers. At runtime
 * only the string value takes part in a comparison or lookup; the constant name does not.
 */
namespace IXRORA.Common;
/// <summary>
/// With only const members, this class can't be instantiated, and its values can serve as switch
/// case labels.
/// </summary>
public static class ParameterConstants
{
    //MODBUS
    public const string GENERAL_MODBUS_ADDRESS = "General.Modbus.Addr";
    /// <summary>
    /// Keys follow an Area.Group.Name dotted pattern with no spaces, and an ordinal comparison is
    /// case-sensitive, so spelling and capitals must match exactly.
    /// </summary>
    public const string GENERAL_MODBUS_OFFSET = "General.Modbus.Offset";
    public const string GENERAL_MODBUS_SPEED = "General.Modbus.Speed";
    public const string GENERAL_MODBUS_PARITY = "General.Modbus.Parity";
    public const string GENERAL_MODBUS_STOPBITS = "General.Modbus.StopBits";

    //LAN
    public const string GENERAL_LAN_STATIC_IP = "General.Lan.StaticIp";
    /// <summary>
    /// The Static-prefixed keys and the plain Ip and DefaultGateway keys below are different
    /// strings. Only the static netmask has a key; there is no plain netmask counterpart.
    /// </summary>
    public const string GENERAL_LAN_STATIC_MASK = "General.Lan.StaticNetMask";
    public const string GENERAL_LAN_STATIC_GW = "General.Lan.StaticDefaultGateway";
    public const string GENERAL_LAN_DHCP = "General.Lan.Dhcp";
    public const string GENERAL_LAN_IP = "General.Lan.Ip";
    public const string GENERAL_LAN_GW = "General.Lan.DefaultGateway";
    public const string GENERAL_LAN_MAC = "General.Lan.Mac";

    
    //Board
    public const string GENERAL_BOARD_PRODUCTID_COMM = "General.Board.ProductIdComm";
    /// <summary>
    /// These Comm-suffixed board keys have Box-suffixed counterparts further down, and the two sets
    /// are distinct strings.
    /// </summary>
    public const string GENERAL_BOARD_SWVERSION_COMM = "General.Board.SwVersionComm";
    public const string GENERAL_BOARD_UPTIME = "General.Board.UpTime";

    /// <summary>
    /// SerialBoardComm, General.SerialBoard and General.Board.SerialBoardBox are three separate
    /// keys.
    /// </summary>
    public const string GENERAL_BOARD_SERIAL_COMM = "General.Board.SerialBoardComm";

    
    //Network
    public const string NETWORKDUCO_RSSIN2M = "NetworkNornetix.RssiN2M";
    /// <summary>
    /// These constant names use a NETWORKDUCO prefix while their values begin with NetworkNornetix;
    /// only the value is seen at runtime.
    /// </summary>
    public const string NETWORKDUCO_RSSIN2H = "NetworkNornetix.RssiN2H";
    public const string NETWORKDUCO_HOPRF = "NetworkNornetix.HopRf";
    public const string NETWORKDUCO_COMM_ERR_CTR = "NetworkNornetix.CommErrorCtr";

    /// <summary>
    /// NetworkType sits directly under General, not in the NetworkNornetix area.
    /// </summary>
    public const string GENERAL_NETWORK_TYPE = "General.NetworkType";

    //General
    public const string GENERAL_ADDR = "General.Addr";
    /// <summary>
    /// Addr, SubAddr and SubType sit directly under General, apart from the Modbus address key
    /// General.Modbus.Addr.
    /// </summary>
    public const string GENERAL_SUB_ADDR = "General.SubAddr";
    public const string GENERAL_SUB_TYPE = "General.SubType";
    /// <summary>
    /// The constant is named NODE_TYPE, but its key is General.Type.
    /// </summary>
    public const string GENERAL_NODE_TYPE = "General.Type";

    /// <summary>
    /// Holds the same string as NETWORKDUCO_COMM_ERR_CTR, so both constants name one key and
    /// compare equal.
    /// </summary>
    public const string GENERAL_COMM_ERR_COUNTER = "NetworkNornetix.CommErrorCtr";

    public const string GENERAL_PARENT_ID = "General.Parent";
    public const string GENERAL_ASSO_ID = "General.Asso";

    /// <summary>
    /// The three power keys differ only in their last segment: Now, Avg and Max.
    /// </summary>
    public const string GENERAL_POWER_POWERNOW = "General.Power.PowerNow";
    public const string GENERAL_POWER_POWERAVG = "General.Power.PowerAvg";
    public const string GENERAL_POWER_POWERMAX = "General.Power.PowerMax";

    public const string GENERAL_SETUP_COMPLETE = "General.Setup.Complete";
    public const string GENERAL_SETUP_LANGUAGE = "General.Setup.Language";
    public const string GENERAL_SETUP_COUNTRY = "General.Setup.Country";

    //VENTILATION
    public const string VENTILATION_STATE = "Ventilation.State";
    /// <summary>
    /// The remaining state time and the target flow level have their own keys beside
    /// Ventilation.State.
    /// </summary>
    public const string VENTILATION_TIME_STATE_REMAIN = "Ventilation.TimeStateRemain";
    public const string VENTILATION_FLOW_LVL_TGT = "Ventilation.FlowLvlTgt";

    public const string VENTILATION_POS = "Ventilation.Pos";
    public const string VENTILATION_FLOW_LVL_REQ_SENSOR = "Ventilation.FlowLvlReqSensor";
    public const string VENTILATION_FLOW_LVL_OVRL = "Ventilation.FlowLvlOvrl";

    /// <summary>
    /// Calibration keys share the Ventilation.Calibration prefix, and the manual PWM level keys are
    /// numbered 1 to 3.
    /// </summary>
    public const string VENTILATION_CALIBRATION_VALID = "Ventilation.Calibration.Valid";
    public const string VENTILATION_CALIBRATION_PWM_LVL_MAN1 = "Ventilation.Calibration.PwmLvlMan1";
    public const string VENTILATION_CALIBRATION_PWM_LVL_MAN2 = "Ventilation.Calibration.PwmLvlMan2";
    public const string VENTILATION_CALIBRATION_PWM_LVL_MAN3 = "Ventilation.Calibration.PwmLvlMan3";
    public const string VENTILATION_CALIBRATION_PRESS_DELTA_TOTAL = "Ventilation.Calibration.PressDeltaTotal";
    public const string VENTILATION_CALIBRATION_PRESS_EHA = "Ventilation.Calibration.PressEha";

    /// <summary>
    /// The zone number is part of the literal, so the four flow keys and the four pressure keys
    /// differ only in their final digit.
    /// </summary>
    public const string VENTILATION_CALIBRATION_FLOW_SUP_CFG_ZONE1 = "Ventilation.Calibration.FlowSupCfgZone1";
    public const string VENTILATION_CALIBRATION_FLOW_SUP_CFG_ZONE2 = "Ventilation.Calibration.FlowSupCfgZone2";
    public const string VENTILATION_CALIBRATION_FLOW_SUP_CFG_ZONE3 = "Ventilation.Calibration.FlowSupCfgZone3";
    public const string VENTILATION_CALIBRATION_FLOW_SUP_CFG_ZONE4 = "Ventilation.Calibration.FlowSupCfgZone4";

    public const string VENTILATION_CALIBRATION_PRESS_SUP_CFG_ZONE1 = "Ventilation.Calibration.PressSupCfgZone1";
    public const string VENTILATION_CALIBRATION_PRESS_SUP_CFG_ZONE2 = "Ventilation.Calibration.PressSupCfgZone2";
    public const string VENTILATION_CALIBRATION_PRESS_SUP_CFG_ZONE3 = "Ventilation.Calibration.PressSupCfgZone3";
    public const string VENTILATION_CALIBRATION_PRESS_SUP_CFG_ZONE4 = "Ventilation.Calibration.PressSupCfgZone4";

    /// <summary>
    /// The Eha configuration has one pressure key and one flow key, neither with a zone suffix.
    /// </summary>
    public const string VENTILATION_CALIBRATION_PRESS_EHA_CFG = "Ventilation.Calibration.PressEhaCfg";
    public const string VENTILATION_CALIBRATION_FLOW_EHA_CFG = "Ventilation.Calibration.FlowEhaCfg";
 

    /// <summary>
    /// Four temperature keys sit under Ventilation.Sensor, separate from the plain Sensor.Temp key
    /// further down.
    /// </summary>
    public const string VENTILATION_SENSOR_TEMP_ETA = "Ventilation.Sensor.TempEta";
    public const string VENTILATION_SENSOR_TEMP_EHA = "Ventilation.Sensor.TempEha";
    public const string VENTILATION_SENSOR_TEMP_ODA = "Ventilation.Sensor.TempOda";
    public const string VENTILATION_SENSOR_TEMP_SUP = "Ventilation.Sensor.TempSup";


    /// <summary>
    /// Fan keys come in Eha and Sup pairs under Ventilation.Fan.
    /// </summary>
    public const string VENTILATION_FAN_SPEED_EHA = "Ventilation.Fan.SpeedEha";
    public const string VENTILATION_FAN_SPEED_SUP = "Ventilation.Fan.SpeedSup";

    public const string VENTILATION_FAN_PRESS_EHA = "Ventilation.Fan.PressEha";
    public const string VENTILATION_FAN_PRESS_SUP = "Ventilation.Fan.PressSup";

    /// <summary>
    /// These Tgt-suffixed keys differ from the fan pressure keys just above.
    /// </summary>
    public const string VENTILATION_FAN_PRESS_EHA_TGT = "Ventilation.Fan.PressEhaTgt";
    public const string VENTILATION_FAN_PRESS_SUP_TGT = "Ventilation.Fan.PressSupTgt";

    /// <summary>
    /// Pwm and PwmLvl are different key strings for the same Eha/Sup fan pair.
    /// </summary>
    public const string VENTILATION_FAN_PWM_EHA = "Ventilation.Fan.PwmEha";
    public const string VENTILATION_FAN_PWM_SUP = "Ventilation.Fan.PwmSup";

    public const string VENTILATION_FAN_PWM_LVL_EHA = "Ventilation.Fan.PwmLvlEha";
    public const string VENTILATION_FAN_PWM_LVL_SUP = "Ventilation.Fan.PwmLvlSup";

    /// <summary>
    /// There is only one Eta zone pressure key, and it has no zone number.
    /// </summary>
    public const string VENTILATION_CALIBRATION_PRESS_ETA_ZONE = "Ventilation.Calibration.PressEtaZone";


    #region Board

    /// <summary>
    /// These board keys sit directly under General, not under General.Board.
    /// </summary>
    public const string GENERAL_SERIALBOARD = "General.SerialBoard";
    public const string GENERAL_SWVERSION = "General.SwVersion";
    public const string GENERAL_WEEKCTR = "General.WeekCtr";
    public const string GENERAL_BOOTCTR = "General.BootCtr";

    #endregion


    #region CO2_DATA
    /// <summary>
    /// These keys use the top-level Sensor area rather than General or Ventilation.
    /// </summary>
    public const string SENSOR_CO2 = "Sensor.Co2";
    public const string SENSOR_RH = "Sensor.Rh";
    public const string SENSOR_TEMP = "Sensor.Temp";
    #endregion

    /// <summary>
    /// Errors is the only key in the Diag area.
    /// </summary>
    public const string DIAG_ERRORS = "Diag.Errors";

    #region BOX DETAILS

    /// <summary>
    /// Box keys all start with General.Board. SerialNornetixBox and SerialBoardBox are two separate
    /// serial keys.
    /// </summary>
    public const string GENERAL_BOARD_SW_VERSION_BOX = "General.Board.SwVersionBox";
    public const string GENERAL_BOARD_PRODUCT_ID_BOX = "General.Board.ProductIdBox";
    public const string GENERAL_BOARD_SERIAL_BOX = "General.Board.SerialNornetixBox";
    public const string GENERAL_BOARD_BOX_SUBTYPE = "General.Board.BoxSubType";
    public const string GENERAL_BOARD_SERIAL_BOARD_BOX = "General.Board.SerialBoardBox";
    public const string GENERAL_BOARD_BOX_NAME = "General.Board.BoxName";
    public const string GENERAL_BOARD_BOX_SUBTYPE_NAME = "General.Board.BoxSubTypeName";

    /// <summary>
    /// The node product id is General.ProductId, outside the Board group, unlike ProductIdComm and
    /// ProductIdBox.
    /// </summary>
    public const string GENERAL_PRODUCT_ID_NODE = "General.ProductId";



    #endregion

    /// <summary>
    /// Heat recovery keys use a three-level HeatRecovery.Group.Name form.
    /// </summary>
    public const string HEATRECOVERY_GENERAL_TIME_FILTER_REMAIN = "HeatRecovery.General.TimeFilterRemain";

    //HR PROTECT FROST)
    public const string HEATRECOVERY_PROTECTFROST_STATE = "HeatRecovery.ProtectFrost.State";
    public const string HEATRECOVERY_PROTECTFROST_LVL_HEATER_ODA = "HeatRecovery.ProtectFrost.LvlHeaterOda";
    public const string HEATRECOVERY_PROTECTFROST_HEATER_ODA_EXT_PRESENT = "HeatRecovery.ProtectFrost.HeaterOdaExtPresent";

    //HR BYPASS
    public const string HEATRECOVERY_BYPASS_POS = "HeatRecovery.Bypass.Pos";
    public const string HEATRECOVERY_BYPASS_TEMP_SUP_TGT = "HeatRecovery.Bypass.TempSupTgt";

    //NIGHTBOOST
    public const string NIGHTBOOST_GENERAL_ENABLE = "NightBoost.General.Enable";
    /// <summary>
    /// Night boost keys all sit under NightBoost.General, with separate start and stop keys for
    /// month and for time.
    /// </summary>
    public const string NIGHTBOOST_GENERAL_TEMPSTART = "NightBoost.General.TempStart";
    public const string NIGHTBOOST_GENERAL_MONTHSTART = "NightBoost.General.MonthStart";
    public const string NIGHTBOOST_GENERAL_MONTHSTOP = "NightBoost.General.MonthStop";
    public const string NIGHTBOOST_GENERAL_TIMESTART = "NightBoost.General.TimeStart";
    public const string NIGHTBOOST_GENERAL_TIMESTOP = "NightBoost.General.TimeStop";

    public const string NIGHTBOOST_GENERAL_FLOW_LVL_REQ_MAX = "NightBoost.General.FlowLvlReqMax";

    //Temperature dependent
    public const string TEMP_DEP_ENABLE = "TempDepEnable";

    //RH
    public const string RH_SETPOINT = "RhSetPoint";
    /// <summary>
    /// TempDepEnable, RhSetPoint, RhDetMode and Co2SetPoint are the only keys here with no dot and
    /// no area prefix.
    /// </summary>
    public const string RH_DETMODE = "RhDetMode";

    //CO2
    
    public const string CO2_SETPOINT = "Co2SetPoint";


}
