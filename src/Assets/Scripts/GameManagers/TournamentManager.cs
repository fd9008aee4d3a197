/*
 * Runs a single-player tournament of four matches in the order Training, FirstRound, SecondRound,
 * Finals, and picks each opponent from the player's character. OnTournamentBegin must run first:
 * it resets the win count and fills the opponents for the first three matches. Each
 * OnMatchFinished call counts a win if the match was not Training and moves to the next match. On
 * reaching Finals it either picks the finals opponent from the results or marks the tournament
 * done. Other scripts reach this object through the static ms_Instance, which Awake sets.
 */
using UnityEngine;

public class TournamentManager : MonoBehaviour {
    public static TournamentManager ms_Instance;

	private Character.E_Character m_PlayerCharacter;

	public enum E_Match
	{
		Training,
		FirstRound,
		SecondRound,
		Finals,
		_Count,
	}

	private const int NUM_MATCHES = 4;
	private E_Match m_CurrentMatch;
	private int m_MatchesWon;
	/// <summary>
	/// Indexed by (int)E_Match. Only OnMatchFinished writes the Finals slot, and only after the
	/// player has at least one win.
	/// </summary>
	private Character.E_Character[] m_MatchOpponents = new Character.E_Character[NUM_MATCHES];
	private bool m_IsPlayerDone;

	void Awake() {
		ms_Instance = this;
	}

	public void OnTournamentBegin( Character.E_Character playerCharacter ) {
		m_PlayerCharacter = playerCharacter;
		m_MatchesWon = 0;
		m_CurrentMatch = E_Match.Training;
		
		// Prepare next opponents
		m_CurrentMatch = E_Match.Training;
		Character.E_Character first;
		Character.E_Character second;

		if ( m_PlayerCharacter == Character.E_Character.Yann ) {
			bool swap = Random.Range( 0, 2 ) > 0;
			first = swap ? Character.E_Character.Dallas : Character.E_Character.Sophie;
			second = swap ? Character.E_Character.Sophie : Character.E_Character.Dallas;
		} else if ( m_PlayerCharacter == Character.E_Character.Sophie ) {
			first = Character.E_Character.Dallas;
			second = Character.E_Character.Yann;
		} else {
			first = Character.E_Character.Sophie;
			second = Character.E_Character.Yann;
		}

		m_MatchOpponents[(int)E_Match.Training] = first;
		// Training and FirstRound use the same opponent.
		m_MatchOpponents[(int)E_Match.FirstRound] = first;
		m_MatchOpponents[(int)E_Match.SecondRound] = second;

		m_IsPlayerDone = false;
	}

	public void OnMatchFinished( bool playerWon ) {
		if (playerWon && m_CurrentMatch != E_Match.Training)
			m_MatchesWon++;

		if (m_CurrentMatch != E_Match.Finals) {
			m_CurrentMatch++;
            if (m_CurrentMatch == E_Match.Finals) {
                // Prepare the second round winner for final match
                if (m_MatchesWon > 0) {                    
                    Character.E_Character winner;
                    if (m_MatchesWon > 1) {
                        if (m_PlayerCharacter == Character.E_Character.Yann) {
                            bool swap = Random.Range(0, 2) > 0;
                            winner = swap ? Character.E_Character.Dallas : Character.E_Character.Sophie;
                        } else {
                            winner = Character.E_Character.Yann;
                        }
                    } else {
                        // With exactly one win, playerWon is the SecondRound result. If the player
                        // won SecondRound after losing FirstRound, the FirstRound opponent goes to
                        // the final; if the player lost SecondRound, the SecondRound opponent
                        // does.
                        winner = playerWon ? m_MatchOpponents[(int)E_Match.FirstRound] : m_MatchOpponents[(int)E_Match.SecondRound];
                    }
                    
                    m_MatchOpponents[(int)E_Match.Finals] = winner;
                } else {
                    // With no wins after both rounds the tournament ends without a final, yet
                    // m_CurrentMatch still reads Finals.
                    m_IsPlayerDone = true;
                }
            }
		} else {
			m_IsPlayerDone = true;
		}
	}

	public E_Match GetMatchType() {
		return m_CurrentMatch;
	}

	public bool IsTournamentDone() {
		return m_IsPlayerDone;
	}

	public int GetMatchesWon() {
		return m_MatchesWon;
	}

	public Character.E_Character GetNextOpponent() {
		return m_MatchOpponents[(int)m_CurrentMatch];
	}
}
