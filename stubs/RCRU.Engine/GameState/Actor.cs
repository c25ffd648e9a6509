// Stand-in for the RCRU engine: a thing in a level, and a thing that walks and has a controller.
using Pixel3D;
using RCRU.Engine.Controllers;

namespace RCRU.Engine
{
	public class Actor
	{
		public Position position;
	}

	public class Ambulator : Actor
	{
		public Controller controller;
	}
}
