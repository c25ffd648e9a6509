// Stand-in: the namespace Galaxy.Api, which the game imports; its types stand in the files beside this one.
namespace Galaxy.Api
{
}
