/// <summary>
/// Circular selector specialised to group boss configurations; all of its behaviour comes from the
/// generic base.
/// </summary>
public class HUDGroupBossCircularSelector : HUDBossCircularSelector<GroupBossConfig>
{
}
