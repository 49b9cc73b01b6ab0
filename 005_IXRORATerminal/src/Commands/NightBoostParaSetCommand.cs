/*
 * Sends a night boost setting change and checks only that the device confirms it. ValidateArgs
 * requires exactly two arguments: a parameter ID that is a key of ParameterNameIdMap, and a value
 * that parses as Int64. The reply is not parsed into parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXRORA.Terminal.Models;

namespace IXRORA.Terminal.Commands;

public class NightBoostParaSetCommand : AbstractTerminalCommand
{
    public NightBoostParaSetCommand(IEnumerable<object> args, Dictionary<int, string> parameterNameIdMap) : base(args, parameterNameIdMap) {}

    public override TerminalCommandType TerminalCommandType => TerminalCommandType.NightBoostParaSet;

    public override IEnumerable<string> SupportedParameterList => ParameterNameIdMap.Values;

    /// <summary>
    /// Success is judged only by "Done" appearing anywhere in the output, in any case. Without it
    /// the method throws InvalidOperationException. With it the method returns an empty sequence.
    /// </summary>
    public override IEnumerable<ITerminalDeviceParameter> ParseTerminalOutput(string terminalOutput)
    {
        // Matches:
        // *) NIGHTBOOST SETTINGS PARAMETER [NB]: 5 Apr 2019 - v1.3.7

        // 1. ACTIVE                    : FALSE
        // 2. TEMPERATURE SETPOINT      : 24
        // 3. START MONTH               : MAY
        // 4. STOP MONTH                : NOVEMBER
        // 5. START TIME                : 22:00
        // 6. STOP TIME                 : 06:00
        // 7. CUTOFF REQUEST            : 50
        // ==============================================================
        // Done
        if (!terminalOutput.Contains("Done", StringComparison.OrdinalIgnoreCase))
            throw new InvalidOperationException($"{CommandName} failed");

        return [];
    }

    public override void ValidateArgs()
    {
        if (Args.Count() != 2)
        {
            throw new ArgumentException("Arg count must be 2!");
        }
        // Type checks run before the map lookup, so "x","5" reports "Arg 0 must be integer". By
        // contrast, "3","5.5" fails on arg 1, and "99","5" passes both type checks but fails the
        // ID check unless 99 is mapped.
        if (!int.TryParse(Args.ElementAt(0), out int parameterId))
        {
            throw new ArgumentException("Arg 0 must be integer");
        }
        if (!long.TryParse(Args.ElementAt(1), out long _))
        {
            throw new ArgumentException("Arg 1 must be Int64");
        }
        if (!ParameterNameIdMap.ContainsKey(parameterId))
        {
            throw new ArgumentException($"parameter ID '{parameterId}' is invalid");
        }
    }

}
