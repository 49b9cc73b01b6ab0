/*
 * Builds terminal device clients per product id. The injected services are stored only to be
 * handed to each new TerminalDeviceClient. The product config service is the only one also used
 * here, to resolve the product's conversion settings before the client is built.
 */
using IXRORA.DeviceClient.Models;
using IXRORA.Storage;
using IXRORA.Storage.Options;
using IXRORA.Terminal.Models;
using Microsoft.Extensions.Logging;
using System;

namespace IXRORA.DeviceClient
{
    public class DeviceClientFactory : IDeviceClientFactory
    {
        private readonly ILogger<Models.IDeviceClient> deviceLogger;
        private readonly ITerminalCommandFactory terminalCommandFactory;
        private readonly ITerminalCommandService terminalCommandService;
        private readonly IProductConfigService productConfigService;
        private readonly IApiRuleService apiRuleService;
        private readonly IErrorConversionService errorConversionService;

        public DeviceClientFactory
        (
            ILogger<Models.IDeviceClient> deviceLogger,
            ITerminalCommandFactory terminalCommandFactory,
            ITerminalCommandService terminalCommandService,
            IProductConfigService productConfigService,
            IApiRuleService apiRuleService,
            IErrorConversionService errorConversionService
        )
        {
            this.deviceLogger = deviceLogger;
            this.terminalCommandFactory = terminalCommandFactory;
            this.terminalCommandService = terminalCommandService;
            this.productConfigService = productConfigService;
            this.apiRuleService = apiRuleService;
            this.errorConversionService = errorConversionService;
        }

        /// <summary>
        /// Initializes a new instance by taking the correct configuration by the productId present in the device response.
        /// </summary>
        public Models.IDeviceClient CreateClient(int productId)
        {
            // Resolution is chained: the product id conversion names the subtype and API
            // conversions to fetch, so it must resolve first. A null at any step throws
            // InvalidOperationException naming what is missing, and no client is created.
            var productIdConversion = productConfigService.GetProductIdConversion(productId) ?? throw new InvalidOperationException($"No valid {nameof(ProductIdConversion)} found for product ID '{productId}'");
            var boxSubTypeConversion = productConfigService.GetBoxSubTypeConversion(productIdConversion.BoxSubTypeConversion) ?? throw new InvalidOperationException($"No valid {nameof(BoxSubTypeConversion)} found for product ID '{productId}'");
            var apiConversion = productConfigService.GetApiConversion(productIdConversion.ApiConversion) ?? throw new InvalidOperationException($"No valid {nameof(ApiConversion)} found for product ID '{productId}'");
            var apiRulesMap = productConfigService.GetTerminalApiRules();

            // Each call returns a new client; the injected services are shared by all clients from
            // this factory, while the three conversions are specific to this product id.
            return new TerminalDeviceClient(deviceLogger, terminalCommandFactory, terminalCommandService, errorConversionService, apiRuleService, productIdConversion, boxSubTypeConversion, apiConversion);
        }
    }
}
