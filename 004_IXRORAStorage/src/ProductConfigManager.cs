/*
 * Supplies the ProductConfig the app runs with: either the options-bound default or a JSON copy
 * downloaded from the installer API and kept as a single database row. UpdateProductConfig
 * replaces that row, and GetProductConfig reads it back on each call; both open a short-lived
 * context from the factory.
 */
using System.Text.Json;
using IXRORA.Common.Options;
using IXRORA.Storage.Models;
using IXRORA.Storage.Options;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace IXRORA.Storage;

public class ProductConfigManager : IProductConfigManager
{
    private static readonly JsonSerializerOptions IgnoreCaseOptions = new () { PropertyNameCaseInsensitive = true };
    
    private readonly ILogger<ProductConfigManager> _logger;
    private readonly IOptions<ProductConfig> _productConfigOptions;
    private readonly IOptions<GlobalConfig> _globalConfigOptions;
    private readonly IDbContextFactory<AppDbContext> _dbFactory;
    private readonly IInstallerApiService _installerApiService;


    public ProductConfigManager(
        ILogger<ProductConfigManager> logger,
        IOptions<ProductConfig> productConfigOptions,
        IOptions<GlobalConfig> globalConfigOptions,
        IDbContextFactory<AppDbContext> dbFactory, 
        IInstallerApiService installerApiService)
    {
        _logger = logger;
        _productConfigOptions = productConfigOptions;
        _globalConfigOptions = globalConfigOptions;
        _dbFactory = dbFactory;
        _installerApiService = installerApiService;
    }
    
    /// <summary>
    /// The default wins whenever IsDefaultProductConfigEnabled is set, even if a downloaded record
    /// exists; otherwise the stored JSON is parsed case-insensitively, and a JSON null body throws
    /// JsonException.
    /// </summary>
    public ProductConfig GetProductConfig()
    {
        using var context = _dbFactory.CreateDbContext();
        var jsonFile = context.ProductConfigRecords.FirstOrDefault()?.JsonFile;
        ProductConfig productConfig;
        if (_globalConfigOptions.Value.IsDefaultProductConfigEnabled || jsonFile == null)
        {
            _logger.LogInformation("loading default product config...");
            productConfig = _productConfigOptions.Value;
        }
        else
        {
            productConfig = JsonSerializer.Deserialize<ProductConfig>(jsonFile, IgnoreCaseOptions) 
                ?? throw new JsonException();
        }
        
        _logger.LogInformation("loading product config version {version}", productConfig.Version);
        return productConfig;
    }
    
    public async Task UpdateProductConfig()
    {
        var jsonFile = await _installerApiService.DownloadProductConfig();
        // Parsing happens before the database is touched, so a download that is not valid config
        // JSON throws and leaves the stored record as it was.
        var newProductConfig = JsonSerializer.Deserialize<ProductConfig>(jsonFile, IgnoreCaseOptions) 
            ?? throw new JsonException();
        
        using var context = _dbFactory.CreateDbContext();
        // Deleting every row and adding one within a single SaveChanges keeps at most one record,
        // which the FirstOrDefault read in GetProductConfig relies on.
        context.ProductConfigRecords.RemoveRange(context.ProductConfigRecords);
        context.ProductConfigRecords.Add(new ProductConfigRecord { JsonFile = jsonFile });
        context.SaveChanges();
        _logger.LogInformation("successfully updated product-config to version '{new}'...", newProductConfig.Version);
    }
}
