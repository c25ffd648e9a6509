namespace RCRU.Exceptions
{
}
