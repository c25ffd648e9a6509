// Stand-in: the namespace Pixel3D.Input, which the game imports; its types stand in the files beside this one.
namespace Pixel3D.Input
{
}
