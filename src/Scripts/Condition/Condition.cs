/*
 * Base for condition components; subclasses override Evaluate, and this base returns false.
 */
using UnityEngine;

namespace Condition
{
    public class Condition : MonoBehaviour
    {
        public virtual bool Evaluate()
        {
            return false;
        }
    }
}
