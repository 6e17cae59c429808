/*
 * Business-facing contract for shipping methods. It mirrors the repository, but write calls take
 * the whole RequestUser instead of a bare user id. ShippingMethodService implements it by
 * forwarding each call to IShippingMethodRepository and passing the user's UserId as the actor.
 */
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.ShipmentService.Business.Models;
using GALREVAN.ShipmentService.Entities;

namespace GALREVAN.ShipmentService.Business;

public interface IShippingMethodService
{
    Task<Pagination<ShippingMethodEntity>> GetAllAsync(Guid applicationId, ShippingMethodQueryModel queryModel);

    Task<IEnumerable<ShippingMethodEntity>>
        ListAllAsync(Guid applicationId, ShippingMethodQueryModel queryModel);


    Task<ShippingMethodEntity?> FindAsync(Guid applicationId, Guid id);
    Task<ShippingMethodEntity> SaveAsync(Guid applicationId, ShippingMethodEntity shippingMethod, RequestUser actor);

    Task<IEnumerable<ShippingMethodEntity>> SaveAsync(Guid applicationId,
        IEnumerable<ShippingMethodEntity> shippingMethods,
        RequestUser actor);

    Task<ShippingMethodEntity> DeleteAsync(Guid applicationId, Guid id, RequestUser actor);

    Task<IEnumerable<ShippingMethodEntity>> DeleteAsync(Guid applicationId, Guid[] deleteIds, RequestUser actor);
}
