using UnityEngine;

namespace Action
{
    // The empty action: done as soon as it is updated. Derived actions override what they need.
    public class Action : MonoBehaviour
    {
        public virtual void StartAction()
        {
        }

        // Returns true when the action is done.
        public virtual bool UpdateAction()
        {
            return true;
        }

        public virtual void CancelAction()
        {
        }
    }
}
