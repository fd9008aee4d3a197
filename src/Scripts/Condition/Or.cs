/*
 * True when any active, enabled child Condition is true, and also when no child is active; false
 * only if at least one is active and all of those are false.
 */
using UnityEngine;

namespace Condition
{
    public class Or : Condition
    {
        public override bool Evaluate()
        {
            bool allConditionsAreInactive = true;
            foreach (Transform t in transform)
            {
                Condition condition = t.GetComponent<Condition>();
                if (null != condition && condition.isActiveAndEnabled)
                {
                    if(condition.Evaluate())
                        return true;

                    allConditionsAreInactive = false;
                }
            }
            return allConditionsAreInactive;
        }
    }
}
