/*
 * Callback given the result string of a processed payment.
 */
namespace TaldaRio
{
    public delegate void PaymentProcessedHandler(string result);
}
