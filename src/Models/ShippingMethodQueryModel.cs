/*
 * Query filters: inherited paging and search fields plus an optional name.
 */
using GALREVAN.Framework.Common;

namespace GALREVAN.ShipmentService.Business.Models;

public class ShippingMethodQueryModel : PaginationRequest
{
    public string? Name { get; set; }
}
