// Stand-in: the namespace Serialization, which the game imports; its types stand in the files beside this one.
namespace Serialization
{
}
