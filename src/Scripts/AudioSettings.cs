/*
 * Sets, per object, the cross-fade seconds AudioManager uses between that object's sources.
 */
using UnityEngine;

public class AudioSettings : MonoBehaviour
{
    public float m_CrossFadeTime = 0.0f;
}
