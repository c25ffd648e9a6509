namespace Pixel3D.Global
{
}
