/*
 * Registers the shipping-method repository and service as scoped, so each scope's service receives
 * that scope's repository.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace GALREVAN.ShipmentService.Business;

public static class ShipmentServiceCollectionExtensions
{
    public static IServiceCollection RegisterShippingServiceComponents(
        this IServiceCollection services,
        IConfiguration configuration
    )
    {
        services.AddScoped<IShippingMethodRepository, ShippingMethodRepository>();
        services.AddScoped<IShippingMethodService, ShippingMethodService>();

        // Returns the same collection so registrations can be chained.
        return services;
    }
}
