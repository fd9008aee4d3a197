/*
 * Start clones this object into an anchor body and moves the parts under m_Parent, keeping their
 * world pose. It then reconnects joints that pointed at this object to the anchor and removes this
 * object's Rigidbody. FixedUpdate then moves the anchor to follow this transform.
 */
using UnityEngine;

public class SecondaryAnimationObject : MonoBehaviour
{
    public Transform[] m_Parts;

    public Transform m_Parent;

    private Rigidbody m_AnchorBody;

    void Start()
    {
        var go = GameObject.Instantiate(gameObject);
        go.transform.position = transform.position;
        go.transform.rotation = transform.rotation;
        go.transform.localScale = transform.localScale;

        m_AnchorBody = go.GetComponent<Rigidbody>();

        Destroy(go.GetComponent<SecondaryAnimationObject>());

        // The clone is made before the parts move, so copies of any child parts are removed here.
        foreach (Transform child in go.transform)
        {
            Destroy(child.gameObject);
        }

        foreach (var part in m_Parts)
        {
            part.SetParent(m_Parent, true);

            var joint = part.GetComponent<CharacterJoint>();
            if(joint.connectedBody.gameObject == gameObject)
            {
                joint.connectedBody = m_AnchorBody;
            }
        }

        Destroy(GetComponent<Rigidbody>());
    }

    void FixedUpdate()
    {
        m_AnchorBody.MovePosition(transform.position);
        m_AnchorBody.MoveRotation(transform.rotation);
    }
}
