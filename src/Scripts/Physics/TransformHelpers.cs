/*
 * Moves and rotates a child's parent so that the child lands on a target's world position and
 * rotation, optionally rescaling the parent. Nothing changes if the child has no parent.
 */
using UnityEngine;

public class TransformHelpers
{
    public static void AdjustParentTransform(Transform selectedTransform, Transform targetTransform, bool useScale = false)
    {
        var parent = selectedTransform.parent;
        if (parent == null)
        {
            Debug.LogError("[AdjustParentTransform] Selected object has no parent.");
            return;
        }

        // Rotate
        Quaternion rotationDirection = Quaternion.Inverse(selectedTransform.localRotation);
        // With this rotation, the parent rotation times the child's local rotation equals the
        // target rotation.
        Quaternion newRotation = targetTransform.rotation * rotationDirection;

        // Translate
        Vector3 adjustedPosition = -selectedTransform.localPosition;
        adjustedPosition.Scale(parent.lossyScale);
        // The child's local offset, scaled by the parent's world scale and negated, is rotated
        // into the target frame and added to the target position.
        adjustedPosition = targetTransform.TransformPointUnscaled(rotationDirection * adjustedPosition);

        // Set
        parent.position = adjustedPosition;
        parent.rotation = newRotation;

        // Scale
        if (useScale)
        {
            // The target's world scale is divided, per axis, by the child's local scale.
            var selectedScale = selectedTransform.localScale;
            var targetScale = targetTransform.lossyScale;
            var outputScale = new Vector3();
            outputScale.x = targetScale.x / selectedScale.x;
            outputScale.y = targetScale.y / selectedScale.y;
            outputScale.z = targetScale.z / selectedScale.z;

            parent.localScale = outputScale;
        }
    }
}
