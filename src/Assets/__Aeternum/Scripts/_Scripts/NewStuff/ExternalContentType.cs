namespace _0___Telvitor.Scripts.Controller.ExternalContent
{
    /// <summary>
    /// Downloadable contents sold apart from the game
    /// </summary>
    public enum ExternalContentType
    {
        BossRush
    }
}
