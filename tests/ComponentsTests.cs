/*
 * Checks small scene components one at a time on fresh objects after TestScene.Reset. Each case
 * builds its objects, lets TestScene.Frames run their updates, and compares transforms, physics
 * state or returned names with values worked out by hand.
 */
using UnityEngine;
using Xunit;

// GamePhysics, SecondaryAnimationObject, FixedRotation, CameraLookAt, DialogAnchor; ModelImportNode.
public class ComponentsTests
{
    public ComponentsTests()
    {
        TestScene.Reset();
    }

    [Fact]
    public void GravityCoefficientScalesTheDefaultGravity()
    {
        GamePhysics physics = TestScene.Make<GamePhysics>("GamePhysics");
        physics.SetGravityCoeff(0.5f);
        // The second call replaces the first instead of compounding it: gravity ends at 0.25 ×
        // 9.81, not 0.5 × 0.25 × 9.81.
        physics.SetGravityCoeff(0.25f);
        TestScene.AssertNear(new Vector3(0.0f, -9.81f * 0.25f, 0.0f), Physics.gravity);
    }

    [Fact]
    public void SecondaryAnimationHangsItsPartsOnAFollowingAnchorBody()
    {
        GameObject world = new GameObject("World");
        GameObject hair = new GameObject("Hair");
        // Hair stays inactive until the parts and parent are set, so the component's start-up sees
        // them.
        hair.SetActive(false);
        Rigidbody body = hair.AddComponent<Rigidbody>();
        Transform strand = new GameObject("Strand").transform;
        strand.SetParent(hair.transform, false);
        strand.gameObject.AddComponent<CharacterJoint>().connectedBody = body;
        SecondaryAnimationObject secondary = hair.AddComponent<SecondaryAnimationObject>();
        secondary.m_Parts = new Transform[] { strand };
        secondary.m_Parent = world.transform;
        hair.SetActive(true);

        TestScene.Frames(1);

        // After one frame, the strand's joint hangs on a new anchor body and the strand sits under
        // World. Hair has lost its Rigidbody, and the anchor carries neither the component nor any
        // child.
        Rigidbody anchor = strand.GetComponent<CharacterJoint>().connectedBody;
        Assert.NotSame(body, anchor);
        Assert.Same(world.transform, strand.parent);
        Assert.Null(hair.GetComponent<Rigidbody>());
        Assert.Null(anchor.GetComponent<SecondaryAnimationObject>());
        Assert.Single(anchor.GetComponentsInChildren<Transform>());

        // After Hair moves to y = 3, two frames bring the anchor to the same place.
        hair.transform.position = new Vector3(0.0f, 3.0f, 0.0f);
        TestScene.Frames(2);
        TestScene.AssertNear(hair.transform.position, anchor.transform.position);
    }

    [Fact]
    public void FixedRotationKeepsTheChildUprightAtItsOffset()
    {
        Transform parent = new GameObject("Parent").transform;
        Transform child = TestScene.Make<FixedRotation>("Child", parent).transform;
        child.localPosition = new Vector3(1.0f, 2.0f, 0.0f);
        TestScene.Frames(1);

        // A 90° turn about z would carry a child at local (1, 2, 0) to (−2, 1, 0). The asserts
        // require it to keep an identity world rotation and the world position (1, 2, 0).
        parent.rotation = Quaternion.Euler(0.0f, 0.0f, 90.0f);
        TestScene.Frames(1);

        TestScene.AssertNear(Vector3.forward, child.forward);
        TestScene.AssertNear(Vector3.up, child.rotation * Vector3.up);
        TestScene.AssertNear(new Vector3(1.0f, 2.0f, 0.0f), child.position);
    }

    [Fact]
    public void CameraLookAtFollowsItsTarget()
    {
        Transform target = new GameObject("Target").transform;
        CameraLookAt lookAt = TestScene.Make<CameraLookAt>("Camera");
        lookAt.transform.position = new Vector3(0.0f, 0.0f, -5.0f);
        lookAt.target = target;

        target.position = new Vector3(5.0f, 0.0f, 0.0f);
        TestScene.Frames(1);

        // From (0, 0, −5) to (5, 0, 0) the direction is (5, 0, 5), which normalizes to (1, 0, 1) /
        // √2.
        TestScene.AssertNear(new Vector3(1.0f, 0.0f, 1.0f).normalized, lookAt.transform.forward);
    }

    [Fact]
    public void DialogAnchorDefaultsToItsOwnTransform()
    {
        DialogAnchor anchor = TestScene.Make<DialogAnchor>("Actor");
        Assert.Same(anchor.transform, anchor.m_Anchor);
    }

    [Fact]
    public void ModelImportNodeMapsRenamedTransformsBack()
    {
        ModelImportNode node = TestScene.Make<ModelImportNode>("Model");
        ModelImportNode.RenameData rename = new ModelImportNode.RenameData();
        rename.m_OriginalName = "Bone.001";
        rename.m_ModifiedName = "Bone_001";
        node.m_RenamedTransforms = new ModelImportNode.RenameData[] { rename };

        Assert.Equal("Bone.001", node.GetTransformOriginalName("Bone_001"));
        // A name with no rename entry comes back unchanged.
        Assert.Equal("Bone.002", node.GetTransformOriginalName("Bone.002"));
    }
}
