// Stand-in: the namespace Microsoft.Xna.Framework.GamerServices, which the game imports; its types stand in the files beside this one.
namespace Microsoft.Xna.Framework.GamerServices
{
}
