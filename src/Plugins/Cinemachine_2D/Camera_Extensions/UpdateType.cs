/*
 * Update timing choices matching Unity's Update, LateUpdate and FixedUpdate, plus a manual option.
 */
namespace Com.LuisPedroFonseca.ProCamera2D
{
    public enum UpdateType
    {
        Update,
        LateUpdate,
        FixedUpdate,
        ManualUpdate
    }
}
