/// <summary>
/// UnmountCurrentDirectory has an empty body, so calling it does nothing.
/// </summary>
public class SonySaveDataUnmount
{
	public void UnmountCurrentDirectory()
	{}
}
