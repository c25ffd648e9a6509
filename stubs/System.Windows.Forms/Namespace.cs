// Stand-in: the namespace System.Windows.Forms, which the game imports; its types stand in the files beside this one.
namespace System.Windows.Forms
{
}
