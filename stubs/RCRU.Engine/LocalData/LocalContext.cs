namespace RCRU.Engine.LocalData
{
	public class LocalContext
	{
	}
}
