// Stand-in: the namespace NetworkXNA, which the game imports; its types stand in the files beside this one.
namespace NetworkXNA
{
}
