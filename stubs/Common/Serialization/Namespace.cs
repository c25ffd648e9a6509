// Stand-in: the namespace Common.Serialization, which the game imports; its types stand in the files beside this one.
namespace Common.Serialization
{
}
