/*
 * Holds a string constant that identifies the checkout-failure message.
 */
namespace SPConnectorLib
{
  static class Error
  {
    public const string CheckoutFailed = "RS_MESSAGE_CHECKOUT_FAILED";
  }
}
