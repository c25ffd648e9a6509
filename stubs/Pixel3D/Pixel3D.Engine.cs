namespace Pixel3D.Engine
{
}
