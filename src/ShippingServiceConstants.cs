/*
 * Holds the message used in ArgumentException when a shipping method is missing.
 */
namespace GALREVAN.ShipmentService.Business;

public class ShippingServiceConstants
{
  public const string MsgShippingMethodNotFound = "ShippingMethodNotFound";
}
