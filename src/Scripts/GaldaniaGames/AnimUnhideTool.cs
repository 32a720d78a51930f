/// <summary>
/// Empty class with no fields or methods; it holds no behaviour.
/// </summary>
public class AnimUnhideTool
{
    
}
