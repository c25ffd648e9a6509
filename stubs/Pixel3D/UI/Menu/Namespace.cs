// Stand-in: the namespace Pixel3D.UI.Menu, which the game imports; its types stand in the files beside this one.
namespace Pixel3D.UI.Menu
{
}
