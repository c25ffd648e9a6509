namespace Serialization
{
}
