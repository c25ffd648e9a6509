namespace Steamworks
{
	public class Callback<T>
	{
	}
}
