// Stand-in: the namespace fwd.rollback.input, which the game imports; its types stand in the files beside this one.
namespace fwd.rollback.input
{
}
