/// <summary>
/// Circular selector specialised to single boss configurations; all of its behaviour comes from the
/// generic base.
/// </summary>
public class HUDSingleBossCircularSelector : HUDBossCircularSelector<SingleBossConfig>
{
}
