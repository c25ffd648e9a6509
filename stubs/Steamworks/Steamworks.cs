namespace Steamworks
{
}
