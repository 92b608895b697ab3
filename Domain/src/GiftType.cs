/*
 * Gift kinds, numbered 0 to 4 in declaration order.
 */
namespace Domain
{

    public enum GiftType
    {
        Gold,
        Gem,
        Point,
        BasicTicket,
        SpecialTicket
    }

}
