/*
 * Tests TournamentManager only through its public calls. OnTournamentBegin sets the player's
 * character, and each OnMatchFinished reports a result and moves on to the next match. Between
 * these calls the tests read the match type, the next opponent, the win count and whether the
 * tournament is done. Tests also call OnTournamentBegin again on the same manager and expect it to
 * start over from training with zero wins.
 */
using UnityEngine;
using Xunit;

// TournamentManager's rounds, opponents and results.
public class TournamentTests
{
    private TournamentManager m_Tournament;

    public TournamentTests()
    {
        TestScene.Reset();
        m_Tournament = TestScene.Make<TournamentManager>("TournamentManager");
    }

    // Plays the rounds with these results and returns the finals opponent, or null when the player is out.
    private Character.E_Character? PlayToFinals(Character.E_Character player, bool firstRound, bool secondRound)
    {
        m_Tournament.OnTournamentBegin(player);
        // The first result is for training and is always a win here. The next two are the first
        // round and the second round.
        m_Tournament.OnMatchFinished(true);
        m_Tournament.OnMatchFinished(firstRound);
        m_Tournament.OnMatchFinished(secondRound);
        // Losing both rounds ends the tournament before the finals, which this helper reports as
        // null.
        if (m_Tournament.IsTournamentDone())
        {
            return null;
        }
        Assert.Equal(TournamentManager.E_Match.Finals, m_Tournament.GetMatchType());
        return m_Tournament.GetNextOpponent();
    }

    [Fact]
    public void OpponentsFollowThePlayersCharacter()
    {
        m_Tournament.OnTournamentBegin(Character.E_Character.Sophie);
        Assert.Equal(TournamentManager.E_Match.Training, m_Tournament.GetMatchType());
        Assert.Equal(Character.E_Character.Dallas, m_Tournament.GetNextOpponent());
        m_Tournament.OnMatchFinished(true);
        Assert.Equal(TournamentManager.E_Match.FirstRound, m_Tournament.GetMatchType());
        Assert.Equal(Character.E_Character.Dallas, m_Tournament.GetNextOpponent());
        // Winning training leaves the win count at 0.
        Assert.Equal(0, m_Tournament.GetMatchesWon()); // training does not count
        m_Tournament.OnMatchFinished(true);
        Assert.Equal(Character.E_Character.Yann, m_Tournament.GetNextOpponent());

        m_Tournament.OnTournamentBegin(Character.E_Character.Dallas);
        Assert.Equal(Character.E_Character.Sophie, m_Tournament.GetNextOpponent());
        Assert.Equal(0, m_Tournament.GetMatchesWon());

        // With Yann as the player the opponents come from the seeded random picks, so only their
        // distinctness is checked.
        m_Tournament.OnTournamentBegin(Character.E_Character.Yann);
        Character.E_Character first = m_Tournament.GetNextOpponent();
        m_Tournament.OnMatchFinished(false);
        m_Tournament.OnMatchFinished(false);
        Assert.NotEqual(Character.E_Character.Yann, first);
        // After the training and first-round results, the second-round opponent differs from the
        // first one and from Yann.
        Assert.NotEqual(first, m_Tournament.GetNextOpponent());
        Assert.NotEqual(Character.E_Character.Yann, m_Tournament.GetNextOpponent());
    }

    [Fact]
    public void FinalsOpponentComesFromTheResults()
    {
        Assert.Equal(Character.E_Character.Yann, PlayToFinals(Character.E_Character.Dallas, true, true));
        // The same manager is reused across these calls, so each OnTournamentBegin must reset the
        // earlier run.
        Assert.NotEqual(Character.E_Character.Yann, PlayToFinals(Character.E_Character.Yann, true, true));
        Assert.Equal(Character.E_Character.Yann, PlayToFinals(Character.E_Character.Sophie, true, false)); // who beat the player
        Assert.Equal(Character.E_Character.Dallas, PlayToFinals(Character.E_Character.Sophie, false, true)); // the first round's winner
        Assert.Null(PlayToFinals(Character.E_Character.Sophie, false, false));
    }

    [Fact]
    public void TournamentEndsAfterTheFinals()
    {
        PlayToFinals(Character.E_Character.Dallas, true, true);
        Assert.False(m_Tournament.IsTournamentDone());

        // This finals win makes 3 counted wins: the first round, the second round and the finals,
        // since training is excluded.
        m_Tournament.OnMatchFinished(true);

        Assert.True(m_Tournament.IsTournamentDone());
        Assert.Equal(3, m_Tournament.GetMatchesWon());
    }
}
