/// <summary>
/// Two-way switch naming whether a camera target is added or removed.
/// </summary>
public enum PC2DAddOrRemoveCameraTarget
{
    Add,
    Remove
}
