using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// The example's scene, built once in this test process (the game's statics make one scene per
/// process) with its own save folder; rule tests run frames on it directly.
/// </summary>
public class SceneFixture
{
    public SceneFixture()
    {
        Application.persistentDataPath = ExampleRun.NewSaveDir();
        UnityEngine.Random.InitState(1);
        Scene.Build();
        EngineHost.StartScene();
        Frames(3);
    }

    public static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            EngineHost.Frame();
        }
    }
}

[CollectionDefinition("Scene")]
public class SceneCollection : ICollectionFixture<SceneFixture>
{
}
