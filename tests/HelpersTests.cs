/*
 * Checks the transform and math helpers on plain objects, comparing each result with positions,
 * directions and angles worked out by hand.
 */
using UnityEngine;
using Xunit;

// TransformExtensions, TransformHelpers and MathHelpers.
public class HelpersTests
{
    public HelpersTests()
    {
        TestScene.Reset();
    }

    [Fact]
    public void UnscaledPointsIgnoreTheTransformsScale()
    {
        Transform t = new GameObject("T").transform;
        t.position = new Vector3(1.0f, 2.0f, 3.0f);
        t.rotation = Quaternion.Euler(0.0f, 90.0f, 0.0f);
        t.localScale = new Vector3(2.0f, 2.0f, 2.0f);

        // A 90° yaw turns local (0, 0, 1) into (1, 0, 0), so the point is (1, 2, 3) + (1, 0, 0) =
        // (2, 2, 3); with the scale of 2 applied it would be (3, 2, 3). The inverse maps (2, 2, 3)
        // back to (0, 0, 1).
        TestScene.AssertNear(new Vector3(2.0f, 2.0f, 3.0f), t.TransformPointUnscaled(new Vector3(0.0f, 0.0f, 1.0f)));
        TestScene.AssertNear(new Vector3(0.0f, 0.0f, 1.0f), t.InverseTransformPointUnscaled(new Vector3(2.0f, 2.0f, 3.0f)));
    }

    [Fact]
    public void FindInHierarchyAndGetRootComponentWalkTheTree()
    {
        Canvas canvas = TestScene.Make<Canvas>("Root");
        Transform a = new GameObject("A").transform;
        a.SetParent(canvas.transform, false);
        Transform target = new GameObject("Target").transform;
        target.SetParent(new GameObject("B").transform, false);
        target.parent.SetParent(a, false);

        // Target sits two levels down, under A and then B, and is still found. The root itself is
        // skipped unless the second argument is true, and an empty name finds nothing.
        Assert.Same(target, canvas.transform.FindInHierarchy("Target"));
        Assert.Null(canvas.transform.FindInHierarchy("Root"));
        Assert.Same(canvas.transform, canvas.transform.FindInHierarchy("Root", true));
        Assert.Null(canvas.transform.FindInHierarchy(string.Empty));
        // From Target, GetRootComponent reaches the Canvas at the top; with no Camera anywhere
        // above A it returns null.
        Assert.Same(canvas, target.GetRootComponent<Canvas>());
        Assert.Null(a.GetRootComponent<Camera>());
    }

    [Fact]
    public void AdjustParentTransformPutsTheChildOnTheTarget()
    {
        Transform parent = new GameObject("Parent").transform;
        parent.position = new Vector3(-1.0f, 0.0f, 0.0f);
        parent.localScale = new Vector3(2.0f, 2.0f, 2.0f);
        Transform child = new GameObject("Child").transform;
        child.SetParent(parent, false);
        child.localPosition = new Vector3(0.0f, 1.0f, 0.0f);
        child.localRotation = Quaternion.Euler(0.0f, 90.0f, 0.0f);
        Transform target = new GameObject("Target").transform;
        target.position = new Vector3(5.0f, 1.0f, 2.0f);
        target.rotation = Quaternion.Euler(0.0f, 45.0f, 0.0f);

        // Moves and turns the parent so the child lands on the target's position and facing,
        // despite the child's own offset, its 90° turn and the parent's scale of 2.
        TransformHelpers.AdjustParentTransform(child, target);

        TestScene.AssertNear(target.position, child.position);
        TestScene.AssertNear(target.forward, child.forward);

        // With true, the parent's scale is also reset to one.
        TransformHelpers.AdjustParentTransform(child, target, true);
        TestScene.AssertNear(Vector3.one, parent.localScale);

        Vector3 before = target.position;
        TransformHelpers.AdjustParentTransform(target, child); // no parent: left alone
        TestScene.AssertNear(before, target.position);
    }

    [Fact]
    public void SetWorldPointInCanvasPutsTheRectOverTheWorldPoint()
    {
        GameObject canvas = new GameObject("Canvas");
        canvas.AddComponent<RectTransform>();
        canvas.AddComponent<Canvas>();
        RectTransform rect = new GameObject("Rect").AddComponent<RectTransform>();
        rect.SetParent(canvas.transform, false);
        Camera camera = TestScene.Make<Camera>("Camera");
        camera.transform.position = new Vector3(0.0f, 0.0f, -10.0f);

        rect.SetWorldPointInCanvas(new Vector3(0.0f, 0.0f, 0.0f), camera);
        // A camera at z = −10 looking down +z projects the origin to the screen centre;
        // Screen.width / 2 is integer division.
        TestScene.AssertNear(new Vector3(Screen.width / 2, Screen.height / 2, 0.0f), rect.position);

        rect.SetWorldPointInCanvas(new Vector3(1.0f, 0.0f, 0.0f), camera);
        Assert.True(rect.position.x > Screen.width / 2);

        RectTransform loose = new GameObject("Loose").AddComponent<RectTransform>();
        loose.SetWorldPointInCanvas(new Vector3(1.0f, 0.0f, 0.0f), camera); // no canvas: left alone
        TestScene.AssertNear(Vector3.zero, loose.position);
    }

    [Fact]
    public void MathHelpersRotateAroundAPivotAndNormalizeAngles()
    {
        // (2, 0, 0) is offset by (1, 0, 0) from the pivot; a 90° yaw turns that offset into (0, 0,
        // −1), which gives (1, 0, −1).
        TestScene.AssertNear(new Vector3(1.0f, 0.0f, -1.0f), MathHelpers.RotatePointAroundPivot(new Vector3(2.0f, 0.0f, 0.0f), new Vector3(1.0f, 0.0f, 0.0f), Quaternion.Euler(0.0f, 90.0f, 0.0f)));
        // 270 − 360 = −90 and −190 + 360 = 170, while 180 and −180 both come back as given, so
        // both ends of the range are kept.
        Assert.Equal(-90.0f, MathHelpers.NormalizeAngle180(270.0f));
        Assert.Equal(170.0f, MathHelpers.NormalizeAngle180(-190.0f));
        Assert.Equal(180.0f, MathHelpers.NormalizeAngle180(180.0f));
        Assert.Equal(-180.0f, MathHelpers.NormalizeAngle180(-180.0f));
    }
}
