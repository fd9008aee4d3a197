/*
 * Supplies an anchor transform, falling back to this object's own transform.
 */
using UnityEngine;

public class DialogAnchor : MonoBehaviour
{
	public Transform m_Anchor;

	void Awake ()
    {
		if (m_Anchor == null)
		{
			m_Anchor = transform;
		}
	}
}
