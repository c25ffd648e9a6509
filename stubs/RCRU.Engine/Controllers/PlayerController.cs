namespace RCRU.Engine.Controllers
{
	public class PlayerController
	{
	}
}
