namespace RCRU.Networking
{
}
