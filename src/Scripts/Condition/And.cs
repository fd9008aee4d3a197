/*
 * True when every active, enabled Condition on a direct child evaluates true; evaluation stops at
 * the first false, and with no such child the result is true.
 */
using UnityEngine;

namespace Condition
{
    public class And : Condition
    {
        public override bool Evaluate()
        {
            foreach (Transform t in transform)
            {
                Condition condition = t.GetComponent<Condition>();
                if (null != condition && condition.isActiveAndEnabled)
                {
                    if (!condition.Evaluate())
                        return false;
                }
            }
            return true;
        }
    }
}
