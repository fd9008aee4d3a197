/*
 * Runs, as one action, the active and enabled Action components on its direct children, in child
 * order. UpdateAction starts each next action as soon as the previous one reports done, so several
 * instant actions can finish in one frame.
 */
using UnityEngine;
using System.Collections;

namespace Action
{
    // Runs the actions of its children one after the other.
    public class Sequence : Action
    {
        private ArrayList m_Actions = new ArrayList();
        private int m_CurrentIndex = 0;

        public override void StartAction()
        {
            m_Actions.Clear();
            // One Action per child, and the list is rebuilt on every start.
            foreach (Transform t in transform)
            {
                Action action = t.GetComponent<Action>();
                if (null != action && action.isActiveAndEnabled)
                {
                    m_Actions.Add(action);
                }
            }

            m_CurrentIndex = 0;
            if (m_Actions.Count > 0)
            {
                (m_Actions[0] as Action).StartAction();
            }
        }

        public override bool UpdateAction()
        {
            // An empty sequence is done on its first update.
            while (m_CurrentIndex < m_Actions.Count)
            {
                if (!(m_Actions[m_CurrentIndex] as Action).UpdateAction())
                {
                    return false;
                }

                ++m_CurrentIndex;
                if (m_CurrentIndex < m_Actions.Count)
                {
                    (m_Actions[m_CurrentIndex] as Action).StartAction();
                }
            }
            return true;
        }

        public override void CancelAction()
        {
            if (m_CurrentIndex < m_Actions.Count)
            {
                (m_Actions[m_CurrentIndex] as Action).CancelAction();
            }
            // With the index past the end, a later UpdateAction returns true at once.
            m_CurrentIndex = m_Actions.Count;
        }
    }
}
