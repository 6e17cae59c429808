/*
 * Data-access contract for shipping methods. Every call is scoped by an application id, and writes
 * take the acting user's id, which is stamped on the changed rows; ShippingMethodService forwards
 * to it.
 */
using GALREVAN.Framework.Common;
using GALREVAN.ShipmentService.Business.Models;
using GALREVAN.ShipmentService.Entities;

namespace GALREVAN.ShipmentService.Business;

public interface IShippingMethodRepository
{
    Task<Pagination<ShippingMethodEntity>> GetAllAsync(Guid applicationId, ShippingMethodQueryModel queryModel);

    /// <summary>
    /// Unlike GetAllAsync, this returns every match at once, with no paging.
    /// </summary>
    Task<IEnumerable<ShippingMethodEntity>>
        ListAllAsync(Guid applicationId, ShippingMethodQueryModel queryModel);


    Task<ShippingMethodEntity?> FindAsync(Guid applicationId, Guid id);
    Task<ShippingMethodEntity> SaveAsync(Guid applicationId, ShippingMethodEntity shippingMethod, Guid actorId);

    Task<IEnumerable<ShippingMethodEntity>> SaveAsync(Guid applicationId,
        IEnumerable<ShippingMethodEntity> shippingMethods,
        Guid actorId);

    Task<ShippingMethodEntity> DeleteAsync(Guid applicationId, Guid id, Guid actorId);

    Task<IEnumerable<ShippingMethodEntity>> DeleteAsync(Guid applicationId, Guid[] deleteIds, Guid actorId);
}
