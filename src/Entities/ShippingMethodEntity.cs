/*
 * Holds one shipping method of one application: price, display text, a soft-delete flag, and
 * creator and last-editor stamps that the save and delete calls fill in. String members start
 * empty, so an unset one is never null.
 */
namespace GALREVAN.ShipmentService.Entities;

/// <summary>
/// A shipping method of one application; deleting only sets IsDeleted.
/// </summary>
public class ShippingMethodEntity
{
    /// <summary>
    /// Left as Guid.Empty on a new method; the save assigns it, and a save with an Id already set
    /// updates that row.
    /// </summary>
    public Guid Id { get; set; }
    public Guid ApplicationId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string Currency { get; set; } = string.Empty;
    public decimal BasePrice { get; set; }
    public string ShippingOptionsObj { get; set; } = string.Empty;
    public string LanguageId { get; set; } = string.Empty;
    public string ImageUrl { get; set; } = string.Empty;
    public string ShipmentImplementationClassName { get; set; } = string.Empty;
    public bool IsDefault { get; set; }
    public bool IsActive { get; set; }
    public int Order { get; set; }
    public string MetadataContent { get; set; } = string.Empty;
    public string MetaContentType { get; set; } = string.Empty;
    public bool IsDeleted { get; set; }
    public Guid CreatedByUserId { get; set; }
    public DateTime CreatedOnDate { get; set; }
    public Guid LastModifiedByUserId { get; set; }
    public DateTime LastModifiedOnDate { get; set; }
}
