/*
 * Stores a product config JSON file and when it was downloaded, which defaults to the UTC creation
 * time.
 */
using System;

namespace IXRORA.Storage.Models;

public class ProductConfigRecord {
    public int Id { get; set; }
    public required string JsonFile { get; set; }
    public DateTime? DownloadedOn { get; set; } = DateTime.UtcNow;
}
