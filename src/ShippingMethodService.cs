/*
 * Passes each shipping-method call straight to the repository, with no checks or caching of its
 * own. Write calls reduce the RequestUser to its UserId, which the repository stamps as creator or
 * modifier. The query model is forwarded as the same object, so the page defaults the repository
 * writes into it in GetAllAsync are visible to the caller afterwards.
 */
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.ShipmentService.Business.Models;
using GALREVAN.ShipmentService.Entities;

namespace GALREVAN.ShipmentService.Business;

public class ShippingMethodService : IShippingMethodService
{
    private readonly IShippingMethodRepository _shippingMethodRepository;

    public ShippingMethodService(IShippingMethodRepository shippingMethodRepository)
    {
        _shippingMethodRepository = shippingMethodRepository;
    }

    public Task<Pagination<ShippingMethodEntity>> GetAllAsync(Guid applicationId, ShippingMethodQueryModel queryModel)
    {
        return _shippingMethodRepository.GetAllAsync(applicationId, queryModel);
    }

    public Task<IEnumerable<ShippingMethodEntity>> ListAllAsync(Guid applicationId,
        ShippingMethodQueryModel queryModel)
    {
        return _shippingMethodRepository.ListAllAsync(applicationId, queryModel);
    }

    public Task<ShippingMethodEntity?> FindAsync(Guid applicationId, Guid id)
    {
        return _shippingMethodRepository.FindAsync(applicationId, id);
    }

    public Task<ShippingMethodEntity> SaveAsync(Guid applicationId, ShippingMethodEntity shippingMethod,
        RequestUser actor)
    {
        // actor must be non-null because its UserId is read here; the result may be the stored
        // entity rather than the object passed in.
        return _shippingMethodRepository.SaveAsync(applicationId, shippingMethod, actor.UserId);
    }

    public Task<IEnumerable<ShippingMethodEntity>> SaveAsync(Guid applicationId,
        IEnumerable<ShippingMethodEntity> shippingMethods,
        RequestUser actor)
    {
        // The whole batch is committed in one repository save.
        return _shippingMethodRepository.SaveAsync(applicationId, shippingMethods, actor.UserId);
    }

    public Task<ShippingMethodEntity> DeleteAsync(Guid applicationId, Guid id,
        RequestUser actor)
    {
        // Ends in a soft delete. A missing id surfaces as the repository's ArgumentException.
        return _shippingMethodRepository.DeleteAsync(applicationId, id, actor.UserId);
    }

    public Task<IEnumerable<ShippingMethodEntity>> DeleteAsync(Guid applicationId, Guid[] deleteIds,
        RequestUser actor)
    {
        // Ids that match no row are left out of the returned list.
        return _shippingMethodRepository.DeleteAsync(applicationId, deleteIds, actor.UserId);
    }
}
