/// <summary>
/// The project's layers by index, for comparisons with GameObject.layer.
/// </summary>
public static class Layers
{
    public enum LayerEnum
    {
        // The layer after the named ones of the project settings (Ground is 23)
        EnvironmentTop = 24
    }
}
