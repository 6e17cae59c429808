using GALREVAN.ShipmentService.Entities;
using Microsoft.EntityFrameworkCore;

namespace GALREVAN.OrderService.DB;

/// <summary>
/// The database context; the host chooses the provider when it registers it.
/// </summary>
public class OrderServiceDbContext : DbContext
{
    public OrderServiceDbContext(DbContextOptions<OrderServiceDbContext> options) : base(options)
    {
    }

    public DbSet<ShippingMethodEntity> ShippingMethods => Set<ShippingMethodEntity>();
}
