/// <summary>
/// Shared constant -1, named as the marker for an invalid index.
/// </summary>
public static class Constants
{
    public const int k_iInvalidIndex = -1;
}
