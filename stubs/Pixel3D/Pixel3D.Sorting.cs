namespace Pixel3D.Sorting
{
}
