/*
 * Transform helpers: point conversions that use position and rotation but ignore scale, a name
 * search through the hierarchy, an upward component search, and placement of a UI element over a
 * world point through its Canvas.
 */
using UnityEngine;

public static class TransformExtensions
{
    /// <summary>
    /// Maps a local point to world space with scale fixed at one, so offsets stay in world units.
    /// </summary>
    public static Vector3 TransformPointUnscaled(this Transform transform, Vector3 position)
    {
        var localToWorldMatrix = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one);
        return localToWorldMatrix.MultiplyPoint3x4(position);
    }

    /// <summary>
    /// Inverse of TransformPointUnscaled for the same transform.
    /// </summary>
    public static Vector3 InverseTransformPointUnscaled(this Transform transform, Vector3 position)
    {
        var worldToLocalMatrix = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
        return worldToLocalMatrix.MultiplyPoint3x4(position);
    }

    /// <summary>
    /// An empty name gives null. The root is checked only when includeRoot is set, then direct
    /// children through Find, then each child is searched depth-first, and the first match is
    /// returned.
    /// </summary>
    public static Transform FindInHierarchy(this Transform transform, string name, bool includeRoot = false)
    {
        if (0 == name.Length)
        {
            return null;
        }

        if (includeRoot && transform.name == name)
        {
            return transform;
        }

        var child = transform.Find(name);
        if (null != child)
        {
            return child;
        }

        foreach (Transform child2 in transform)
        {
            var result = child2.FindInHierarchy(name);
            if (null != result)
            {
                return result;
            }
        }
        return null;
    }

    /// <summary>
    /// Checks this transform first, then each parent in turn, and returns the nearest T rather than
    /// the topmost, or null once past the root.
    /// </summary>
    public static T GetRootComponent<T>(this Transform transform) where T : Component
    {
        T rootComponent = null;
        for (var tf = transform; null == rootComponent && null != tf; rootComponent = tf.GetComponent<T>(), tf = tf.parent)
        {
            // empty traversal loop
        }

        return rootComponent;
    }

    /// <summary>
    /// The Canvas search starts at the parent. The world point goes to screen space through camera,
    /// then into the canvas's local plane, then back to world space for this element's position.
    /// </summary>
    public static void SetWorldPointInCanvas(this RectTransform transform, Vector3 worldPos, Camera camera)
    {
        Canvas canvas = null;
        for (var tf = transform.parent; null == canvas && null != tf; canvas = tf.GetComponent<Canvas>(), tf = tf.parent)
        {
            // empty traversal loop
        }

        if (null == canvas)
        {
            Debug.LogError("[TransformHelpers] WorldToCanvasPoint: can't find canvas for current transform");
            return;
        }

        var screenPos = camera.WorldToScreenPoint(worldPos);
        var canvasRectTf = canvas.GetComponent<RectTransform>();

        Vector2 canvas2dPos;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRectTf, screenPos, camera, out canvas2dPos);

        transform.position = canvasRectTf.TransformPoint(canvas2dPos);
    }
}
