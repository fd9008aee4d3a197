/*
 * Adds m_Increment once, when the action starts, to the game variable named by m_VariableName. A
 * name that resolves to _INVALID changes nothing. The base UpdateAction then ends the action on
 * its first update.
 */
using UnityEngine;

namespace Action
{
    // Adds to a GameVariables variable, named as a Comparison names one.
    public class IncrementVariable : Action
    {
        [HideInInspector]
        public string m_VariableName = null;

        public float m_Increment = 1.0f;

        public override void StartAction()
        {
            GameVariables.E_Var variable = GameVariables.ms_Instance.GetVariableFromName(m_VariableName);
            if (variable != GameVariables.E_Var._INVALID)
            {
                GameVariables.ms_Instance.SetValue(variable, GameVariables.ms_Instance.GetValueFloat(variable) + m_Increment);
            }
        }
    }
}
