/*
 * Finds devices on serial ports by opening each candidate port in turn, sending a board-info and a
 * software-version command, and building a DiscoveredDevice from the two replies.
 * DiscoverDevicesAsync runs the port loop and the serial-matching rules, DiscoverDeviceAsync
 * reduces its result to one device, and the private helpers check serials and map reply
 * parameters. Every port is opened and closed through the one shared terminal command service, and
 * the finally block closes each connection before the loop moves to the next port.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using IXRORA.DeviceClient.Models;
using IXRORA.Storage;
using IXRORA.Terminal;
using IXRORA.Terminal.Commands;
using IXRORA.Terminal.Factories;
using IXRORA.Terminal.Models;
using Microsoft.Extensions.Logging;

namespace IXRORA.DeviceClient
{
    /// <inheritdoc />
    public partial class TerminalDeviceDiscoveryService : ITerminalDeviceDiscoveryService
    {
        private readonly ILogger<ITerminalDeviceDiscoveryService> logger;
        private readonly ISerialPortFactory serialPortFactory;
        private readonly ITerminalCommandService terminalCommandService;
        private readonly IProductConfigService productConfigService;

        /// <summary>
        /// Per-port budget of 2000 ms; the same token source is used for opening the connection and
        /// for both commands, so all three share this one deadline.
        /// </summary>
        private const int PORT_TIMEOUT_MS = 2000;

        /// <summary>
        /// Constructs a new <see cref="TerminalDeviceDiscoveryService"/> with the given services.
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="serialPortFactory"></param>
        /// <param name="terminalCommandService"></param>
        /// <param name="productConfigService"></param>
        public TerminalDeviceDiscoveryService(
            ILogger<ITerminalDeviceDiscoveryService> logger,
            ISerialPortFactory serialPortFactory,
            ITerminalCommandService terminalCommandService,
            IProductConfigService productConfigService)
        {
            this.logger = logger;
            this.serialPortFactory = serialPortFactory;
            this.terminalCommandService = terminalCommandService;
            this.productConfigService = productConfigService;
        }

        /// <inheritdoc />
        public IEnumerable<string> ComPortWhiteList => productConfigService.ComPortWhiteList;

        /// <summary>
        /// Matches "RS" followed by exactly ten digits and nothing else, e.g. "RS0123456789";
        /// "rs0123456789" or "RS123" do not match. The PS pattern below has the same form.
        /// </summary>
        [GeneratedRegex("^RS\\d{10}$")]
        private static partial Regex PatternRS();

        [GeneratedRegex("^PS\\d{10}$")]
        private static partial Regex PatternPS();

        /// <inheritdoc />
        public async Task<DiscoveredDevice?> DiscoverDeviceAsync(string? nornetixBoxSerial, IEnumerable<string>? comPortWhiteList, CancellationToken cancellationToken)
        {
            // When a requested serial matched, this list holds just that device; otherwise it is
            // the sorted list, so a device reporting a box serial comes first when there is one.
            List<DiscoveredDevice> discoveredDevices = await DiscoverDevicesAsync(nornetixBoxSerial, comPortWhiteList, cancellationToken);

            // Null when ports exist but no device was kept; with no ports at all, the exception
            // from DiscoverDevicesAsync propagates instead.
            return discoveredDevices.FirstOrDefault();
        }

        /// <inheritdoc />
        public async Task<List<DiscoveredDevice>> DiscoverDevicesAsync(string? nornetixBoxSerial, IEnumerable<string>? comPortWhiteList, CancellationToken cancellationToken)
        {
            // A null, empty or whitespace-only serial means no matching, so every responding
            // device is collected.
            bool isMatching = !string.IsNullOrWhiteSpace(nornetixBoxSerial);
            Dictionary<string, string> portNames = SerialPortFactory.GetSerialPortInfo(comPortWhiteList);

            // With no ports the method throws rather than returning an empty list; an empty list
            // therefore means ports existed but none answered or matched.
            if (portNames.Count <= 0)
                throw new NoSerialPortsFoundException();

            List<DiscoveredDevice> discoveredDevices = new();

            BoardInfoCommand boardInfoCommand = new();
            SwVersionCommand swVersionCommand = new();

            logger.LogInformation("Starting Discovery...");
            foreach (string portName in portNames.Keys)
            {
                cancellationToken.ThrowIfCancellationRequested();

                using ISerialPort serialPort = serialPortFactory.CreateSerialPort(portName);
                using CancellationTokenSource cancelPortTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

                // Cancel the port if the specified timespan has passed
                cancelPortTokenSource.CancelAfter(PORT_TIMEOUT_MS);
                // Only the open call takes this token; the two commands take the source itself,
                // and both are bound to the same deadline and to the caller's token.
                CancellationToken portCancel = cancelPortTokenSource.Token;

                logger.LogInformation("Opening port '{port}'...", portName);
                try
                {
                    await terminalCommandService.OpenDeviceConnectionAsync(portName, portCancel);

                    // Both commands draw on the time left after opening, so a slow board-info
                    // reply leaves less time for the version request.
                    IEnumerable<ITerminalDeviceParameter> boardInfoResponse = await terminalCommandService.ProcessCommandAsync(boardInfoCommand, 3, cancelPortTokenSource);
                    IEnumerable<ITerminalDeviceParameter> swVersionResponse = await terminalCommandService.ProcessCommandAsync(swVersionCommand, 3, cancelPortTokenSource);

                    DiscoveredDevice device = GetDiscoveredDevice(portName, boardInfoResponse, swVersionResponse);

                    // Blank box serials count as absent for the skip rule below.
                    bool isNornetixBoxWithSerial = !string.IsNullOrWhiteSpace(device.SerialNornetixBox);
                    logger.LogInformation("Device '{productId}' discovered with serial '{serial}', evaluating serial...", device.ProductId, device.SerialNornetixBox);
                    // With a requested serial, a matching device is returned alone and the
                    // remaining ports are not probed; a non-matching device is skipped if it
                    // reports its own box serial or if the request has the PS/RS form, and
                    // otherwise kept. E.g. requesting "ABC" keeps a device with no box serial but
                    // skips one reporting "XYZ".
                    if (isMatching)
                    {
                        // Board serials are compared only when the request has the PS/RS form; a
                        // device whose board serial is null never matches.
                        if (IsPSOrRSSerial(nornetixBoxSerial!) && IsMatchingBoardSerial(nornetixBoxSerial!, device))
                        {
                            logger.LogInformation("Matching device '{productId}' discovered. Serial: '{serial}'", device.ProductId, device.SerialBoardBox);
                            // Returning here still runs the finally block and disposes the port
                            // and token source, so the connection is closed before the caller gets
                            // the device.
                            return new List<DiscoveredDevice>(1) { device };
                        }

                        if (IsMatchingNornetixBoxSerial(nornetixBoxSerial!, device))
                        {
                            logger.LogInformation("Matching device '{productId}' discovered. Serial: '{serial}'", device.ProductId, device.SerialNornetixBox);
                            return new List<DiscoveredDevice>(1) { device };
                        }

                        if (isNornetixBoxWithSerial || IsPSOrRSSerial(nornetixBoxSerial!))
                        {
                            logger.LogInformation("Skipping device '{productId}', because it does not match the given serial '{serial}'", device.ProductId, nornetixBoxSerial);
                            continue;
                        }
                    }

                    logger.LogInformation("Discovered device '{productId}', this device has no serial number. Adding to list.", device.ProductId);
                    discoveredDevices.Add(device);
                }
                catch (Exception)
                {
                    // Any failure, including the per-port timeout, only skips this port;
                    // cancellation of the caller's token is caught here too, and the next loop
                    // check, or the one after the last port, rethrows it.
                    logger.LogInformation("Port {port} is not a valid port", portName);
                    // Do nothing, this port is not a valid port
                }
                finally
                {
                    // Runs after success, skip, early return or failure alike.
                    terminalCommandService.CloseDeviceConnection();
                }
            }

            cancellationToken.ThrowIfCancellationRequested();

            // Sorting uses DiscoveredDevice.CompareTo: devices with a non-null SerialNornetixBox
            // come before those with null, and an empty-string serial counts as present here.
            // List.Sort is not stable, so port order within each group may not be kept.
            discoveredDevices.Sort();
            return discoveredDevices;
        }

        private static bool IsPSOrRSSerial(string nornetixBoxSerial)
        {
            return PatternPS().IsMatch(nornetixBoxSerial) ||PatternRS().IsMatch(nornetixBoxSerial);
        }

        /// <summary>
        /// string.Equals is ordinal and case-sensitive; a device with a null box serial never
        /// matches.
        /// </summary>
        private static bool IsMatchingNornetixBoxSerial(string nornetixBoxSerial, DiscoveredDevice device) => nornetixBoxSerial.Equals(device.SerialNornetixBox);

        private static bool IsMatchingBoardSerial(string boardSerial, DiscoveredDevice device) => boardSerial.Equals(device.SerialBoardBox);

        /// <summary>
        /// ProductId and SwVersion are read from the version reply, while both serials and the box
        /// sub type come from the board-info reply; PortName is the only value not read from the
        /// device.
        /// </summary>
        private static DiscoveredDevice GetDiscoveredDevice(string portName, IEnumerable<ITerminalDeviceParameter> boardInfoResponse, IEnumerable<ITerminalDeviceParameter> swVersionResponse)
        {
            return new DiscoveredDevice
            {
                PortName = portName,
                ProductId = swVersionResponse.GetParameterValue<int?>("General.Board.ProductIdBox"),
                SwVersion = swVersionResponse.GetParameterValue<string>("General.Board.SwVersionBox"),
                SerialNornetixBox = boardInfoResponse.GetParameterValue<string>("General.Board.SerialNornetixBox"),
                BoxSubType = boardInfoResponse.GetParameterValue<int?>("General.Board.BoxSubType"),
                SerialBoardBox = boardInfoResponse.GetParameterValue<string>("General.Board.SerialBoardBox")
            };
        }
    }
}
