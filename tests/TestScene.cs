/*
 * Shared helpers for the test classes: Reset clears state at the start of each test, Make adds
 * components, Frames advances the host, and Get and Set reach fields by reflection. Tests share
 * static state, so the assembly attribute turns off parallel test runs.
 */
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Test helpers: a clean stand-in scene for each test, and the example's game scene.
public static class TestScene
{
    // Clears the stand-in's scene and InputManager's session-long statics.
    public static void Reset()
    {
        Host.Clear();
        // Clearing this private static flag lets InputManager set itself up again in the next
        // test.
        typeof(InputManager).GetField("ms_Initialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        // A fixed seed makes random picks, such as Yann's opponents, repeat from run to run.
        UnityEngine.Random.InitState(1);
    }

    public static GameScene StartGame()
    {
        Reset();
        GameScene scene = GameScene.Build();
        scene.Step();
        return scene;
    }

    // An object awake in the scene, with a component added.
    public static T Make<T>(string name, Transform parent = null) where T : Component
    {
        GameObject go = new GameObject(name);
        // With a null parent the object goes to the scene root.
        go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }

    public static void Frames(int count, float deltaTime = 0.02f)
    {
        for (int i = 0; i < count; ++i)
        {
            Host.RunFrame(deltaTime);
        }
    }

    public static object Get(object target, string field)
    {
        // GetField returns null for an unknown name, so a misspelt field makes Get and Set throw.
        return target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(target);
    }

    public static void Set(object target, string field, object value)
    {
        target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).SetValue(target, value);
    }

    public static void AssertNear(Vector3 expected, Vector3 actual)
    {
        Assert.True((expected - actual).magnitude < 1e-3f, "expected " + expected + ", got " + actual);
    }
}
