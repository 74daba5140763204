/*
 * Immutable bundle of a session, an order total and an order id, set once by the constructor and
 * exposed as getter-only properties.
 */
namespace Misalio.Storyboards
{
    class ThankYouParams
    {
        public Session Session { get; }
        public double Total { get; }
        public string OrderId { get; }
        
        public ThankYouParams(Session session, double total, string orderId)
        {
            Session = session;
            Total = total;
            OrderId = orderId;
        }
    }
}
