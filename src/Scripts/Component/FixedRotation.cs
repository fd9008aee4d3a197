/*
 * Each frame, this cancels the parent's world rotation on both the object's rotation and its
 * starting offset. That keeps the object's world orientation fixed and its offset unrotated.
 */
using UnityEngine;

public class FixedRotation : MonoBehaviour
{
    private Vector2 m_InitLocalPos = Vector2.zero;

    void Start()
    {
        m_InitLocalPos = transform.localPosition;
    }

    void Update()
    {
        var invertRotation = Quaternion.Inverse(transform.parent.rotation);
        transform.localRotation = invertRotation;

        transform.localPosition = invertRotation * m_InitLocalPos;
    }
}
