namespace Common.Serialization
{
}
