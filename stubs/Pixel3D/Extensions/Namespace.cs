// Stand-in: the namespace Pixel3D.Extensions, which the game imports; its types stand in the files beside this one.
namespace Pixel3D.Extensions
{
}
