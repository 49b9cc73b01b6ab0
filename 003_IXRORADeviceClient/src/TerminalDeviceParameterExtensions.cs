using System;
using System.Collections.Generic;
using System.Linq;
using IXRORA.Terminal.Models;

namespace IXRORA.DeviceClient
{
    /// <summary>
    /// Reads and replaces values in a command result by parameter name, and by node id (Key) where
    /// a reply covers several nodes. A missing parameter reads as the type's default.
    /// </summary>
    public static class TerminalDeviceParameterExtensions
    {
        public static ITerminalDeviceParameter? GetParameter(this IEnumerable<ITerminalDeviceParameter> parameters, string name)
            => parameters.FirstOrDefault(p => p.Name == name);

        public static object? GetParameterValue(this IEnumerable<ITerminalDeviceParameter> parameters, string name)
            => parameters.GetParameter(name)?.Value;

        public static T GetParameterValue<T>(this IEnumerable<ITerminalDeviceParameter> parameters, string name)
            => ConvertValue<T>(parameters.GetParameterValue(name));

        public static T GetParameterValue<T>(this IEnumerable<ITerminalDeviceParameter> parameters, int key, string name)
            => ConvertValue<T>(parameters.FirstOrDefault(p => p.Key == key && p.Name == name)?.Value);

        /// <summary>
        /// Puts a new parameter in place of the one with this key and name (or adds it), so the
        /// parameter objects the list shares with other lists are left unchanged.
        /// </summary>
        public static void SetParameterValue(this List<ITerminalDeviceParameter> parameters, int key, string name, object? value)
        {
            var index = parameters.FindIndex(p => p.Key == key && p.Name == name);
            var parameter = new TerminalDeviceParameter { Key = key, Name = name, Value = value };
            if (index < 0) parameters.Add(parameter);
            else parameters[index] = parameter;
        }

        /// <summary>
        /// Values of another numeric or text type are converted, e.g. an int to long? or string.
        /// </summary>
        private static T ConvertValue<T>(object? value)
        {
            if (value is T result) return result;
            if (value is null) return default!;
            return (T)Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
        }
    }
}
