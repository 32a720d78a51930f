/// <summary>
/// Internal off/on switch where Off is 0 and On is 1.
/// </summary>
internal enum MaterialStatus
{
    Off,
    On
}
