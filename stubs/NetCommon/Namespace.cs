// Stand-in: the namespace NetCommon, which the game imports; its types stand in the files beside this one.
namespace NetCommon
{
}
