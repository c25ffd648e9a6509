namespace Steamworks
{
	public class CallResult<T>
	{
	}
}
