/*
 * Immutable holder for a promotional title and body, set once in the constructor and exposed as
 * readonly fields.
 */
namespace Misalio.Storyboards
{
    class NotificationParams
    {
        public readonly string PromoTitle;
        public readonly string PromoBody;
        
        public NotificationParams(string promoTitle, string promoBody)
        {
            PromoTitle = promoTitle;
            PromoBody = promoBody;
        }
    }
}
