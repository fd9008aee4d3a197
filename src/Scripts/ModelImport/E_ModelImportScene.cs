/// <summary>
/// Source scenes for model import, named with spaced integer values.
/// </summary>
public enum E_ModelImportScene
{
    PingPong = 0,
    Environment = 100,
};
