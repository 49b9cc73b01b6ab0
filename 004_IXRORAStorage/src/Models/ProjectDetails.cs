using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace IXRORA.Storage.Models;
public class ProjectDetails {
    /// <summary>
    /// EF Core Project Id
    /// </summary>
    [Key]
    [JsonPropertyName("id")]
    public Guid Id { get; set; } = Guid.NewGuid();
    /// <summary>
    /// Nullable type, but validation rejects null or empty values.
    /// </summary>
    [Required]
    [JsonPropertyName("projectReference")]
    public string? ProjectReference { get; set; }
    [JsonPropertyName("createdOn")]
    public DateTime CreatedOn { get; set; } = DateTime.UtcNow;
    [Required]
    [JsonPropertyName("street")]
    public string Street { get; set; }
    [Required]
    [JsonPropertyName("houseNumber")]
    public string HouseNumber { get; set; }
    [Required]
    [JsonPropertyName("postalCode")]
    public string PostalCode { get; set; }
    [Required]
    [JsonPropertyName("city")]
    public string City { get; set; }
    [Required]
    [JsonPropertyName("country")]
    public string Country { get; set; }
    /// <summary>
    /// Required on a non-nullable bool never fails validation. The default is true.
    /// </summary>
    [Required]
    [JsonPropertyName("groundBound")]
    public bool IsGroundBound { get; set; } = true;
    [JsonPropertyName("installationDate")]
    public DateTime? InstallationDate { get; set; }
    /// <summary>
    /// Serial number of the Nornetix Box
    /// </summary>
    [Required, RegularExpression(@"^(P\d{6}-(\d{2})(1[0-2]|0[1-9])(([1-2]\d)|0[1-9]|30|31)-\d{3}|PS\d{10}|RS\d{10})$", ErrorMessage = "Serial number is not valid")]
    [JsonIgnore] // Don't send unnecessary data to server serialNumber is inside the report
    public string? NornetixBoxSerialNumber { get; set; }
    /// <summary>
    /// Only set to true if the installer has downloaded the project details from the cloud to the USB key
    /// </summary>
    [JsonIgnore]
    public bool? IsExistingCloudProject { get; set; }

    /// <summary>
    /// Child collections stay local. Leaving them out of JSON also avoids the Project back
    /// references of each Intervention.
    /// </summary>
    [JsonIgnore]
    public ICollection<Intervention> Interventions { get; set; } = new List<Intervention>();
    [JsonIgnore]
    public ICollection<InterventionReport> Reports { get; set; } = new List<InterventionReport>();

    /// <summary>
    /// Not stored. True only when the reference, address, country and serial number are all blank;
    /// CreatedOn, IsGroundBound and InstallationDate are ignored.
    /// </summary>
    [JsonIgnore]
    [NotMapped]
    public bool IsEmptyProject => string.IsNullOrWhiteSpace(ProjectReference) && string.IsNullOrWhiteSpace(Street) && string.IsNullOrWhiteSpace(HouseNumber) &&
        string.IsNullOrWhiteSpace(PostalCode) && string.IsNullOrWhiteSpace(City) && string.IsNullOrEmpty(Country) && string.IsNullOrEmpty(NornetixBoxSerialNumber);
}
