/*
 * Actor templates as named integer values, spaced in groups of tens and hundreds.
 */
namespace Action
{
    public enum E_ActorTemplate
    {
        Custom = 0,

        Yann = 10,
        Sophie = 20,
        Dallas = 30,

        Player = 100,
        Opponent = 110,

        Other = 220,
        Winner = 200,
        Loser = 210,
    };
}
