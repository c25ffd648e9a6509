// Stand-in for the Pixel3D engine: the manager of the packed texture bundle; no art ships, so it loads no textures and only keeps its counts.
using Microsoft.Xna.Framework.Graphics;

namespace Pixel3D.Animations.Serialization
{
	public class ImageBundleManager
	{
		private readonly string path;
		private bool canLoadTextures;
		private int presentedFrames;

		public ImageBundleManager(string path, int magicNumber, GraphicsDevice graphicsDevice)
		{
			this.path = path;
		}

		public void SetCanLoadTextures()
		{
			canLoadTextures = true;
		}

		public void PresentedFrame()
		{
			presentedFrames++;
		}

		public string GetStatistics()
		{
			return (canLoadTextures ? "0 textures loaded" : "(not loading yet)") + " from " + System.IO.Path.GetFileName(path) + ", " + presentedFrames + " frames presented";
		}
	}
}
