using UnityEngine;

// Drop this on any camera or object to make it look at another object, even in the editor.
[ExecuteInEditMode]
public class CameraLookAt : MonoBehaviour {
    public Transform target;

    /// <summary>
    /// LateUpdate aims after targets have moved in Update this frame.
    /// </summary>
    void LateUpdate() {
        transform.LookAt(target);
    }
}
