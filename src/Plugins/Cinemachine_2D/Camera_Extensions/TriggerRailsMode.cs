/*
 * Two-state rails mode where Disable is 0 and Enable is 1.
 */
namespace Com.LuisPedroFonseca.ProCamera2D
{
    public enum TriggerRailsMode
    {
        Disable,
        Enable
    }
}
