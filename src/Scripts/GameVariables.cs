/*
 * Holds one global table of game variables keyed by E_Var, with every entry first set to an empty
 * string, plus a map from each enum name to its value. Values are stored as plain objects. The
 * typed getters convert between int and float and return 0 for anything else, the initial empty
 * string included.
 */
using UnityEngine;
using System.Collections;

public class GameVariables : MonoBehaviour
{
    public enum E_Var
    {
        _INVALID = 0,

        TALK_COUNT_SELF,
        TALK_COUNT_YANN,
        TALK_COUNT_SOPHIE,
        TALK_COUNT_DALLAS,

        _COUNT
    };

    public static GameVariables ms_Instance = null;

    /// <summary>
    /// With _INVALID at 0 and _COUNT at 5, FIRST_VARIABLE is 1 and NUM_VARIABLES is 5 - 1 = 4, one
    /// for each TALK_COUNT entry.
    /// </summary>
    public const int FIRST_VARIABLE = ((int)E_Var._INVALID) + 1;
    public const int NUM_VARIABLES = ((int)E_Var._COUNT) - FIRST_VARIABLE;

    private Hashtable m_Values; // of Variable -> Value : e.g.  E_Var.TalkedWithDog -> 1
    private Hashtable m_StringToVar; // of string (of a variable) -> E_Var : e.g.  "TalkedWithDog" -> TalkedWithDog

    private void Awake()
    {
        ms_Instance = this;

        InitTables();
    }

    public void SetValue( E_Var var, object value )
    {
        m_Values[var] = value;
    }

    public string GetValueString( E_Var var )
    {
        return m_Values[var].ToString();
    }
    public float GetValueFloat( E_Var var )
    {
        object val = m_Values[var];
        if (val is float)
            return (float) val;
        if (val is int)
            return (int) val;
        return 0;
    }
    public int GetValueInt( E_Var var )
    {
        object val = m_Values[var];
        if (val is int)
            return (int) val;
        // Floats are floored, so 2.7 gives 2 and -0.5 gives -1.
        if (val is float)
            return Mathf.FloorToInt((float)val);
        return 0;
    }

    public string GetValueString( string varName )
    {
        object e = m_StringToVar[varName];
        if (e != null)
            return GetValueString( (E_Var) e );
        // An unknown name yields an empty string, the same text an unset variable gives.
        return string.Empty;
    }

    public E_Var GetVariableFromName( string varName )
    {
        if (varName != null)
        {
            object varEnum = m_StringToVar[varName];
            if (varEnum != null)
                return (E_Var) varEnum;
        }
        // A null or unknown name maps to _INVALID rather than throwing.
        return E_Var._INVALID;
    }

    private void InitTables()
    {
        m_Values = new Hashtable(NUM_VARIABLES);
        m_StringToVar = new Hashtable(NUM_VARIABLES);
        for( int i = 0 ; i < NUM_VARIABLES ; i++ )
        {
            // With i = 0 this is TALK_COUNT_SELF, stored under the name "TALK_COUNT_SELF".
            E_Var v = (E_Var) (FIRST_VARIABLE + i);
            m_Values.Add(v, string.Empty);
            m_StringToVar.Add(v.ToString(), v);
        }
    }
}
