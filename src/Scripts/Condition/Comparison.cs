/*
 * Compares a named game variable with a constant using the chosen operator. Start resolves
 * m_VariableName through GameVariables into m_Variable, and Evaluate reads that variable's value
 * as a float.
 */
using UnityEngine;

namespace Condition
{
    public class Comparison : Condition
    {
        public enum E_Operator
        {
            Equal = 0,
            Different,
            Greater,
            GreaterEqual,
            Lesser,
            LesserEqual,
        }

        [HideInInspector]
        public string m_VariableName = null;

        /// <summary>
        /// Stays _INVALID until Start runs.
        /// </summary>
        GameVariables.E_Var m_Variable = GameVariables.E_Var._INVALID;

        public E_Operator m_Operator = E_Operator.Equal;

        public float m_Constant = 0.0f;

        void Start()
        {
            m_Variable = GameVariables.ms_Instance.GetVariableFromName(m_VariableName);
        }

        public override bool Evaluate()
        {
            float varValue = GameVariables.ms_Instance.GetValueFloat(m_Variable);

            switch (m_Operator)
            {
                // These are exact float comparisons, so Equal holds only for identical values.
                case E_Operator.Equal              : return varValue == m_Constant;
                case E_Operator.Different          : return varValue != m_Constant;
                case E_Operator.Greater            : return varValue > m_Constant;
                case E_Operator.GreaterEqual       : return varValue >= m_Constant;
                case E_Operator.Lesser             : return varValue < m_Constant;
                case E_Operator.LesserEqual        : return varValue <= m_Constant;
                default: return false;
            }
        }
    }
}
