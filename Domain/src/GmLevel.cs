/*
 * GM privilege levels rising from None at 0; GameMaster aliases GameManager.
 */
namespace Domain
{

    public enum GmLevel
    {
        None,
        Monitor,
        GameManager,
        GameMaster = GameManager,
        Developer,
        Administrator,
        Distributor,
    }

}
