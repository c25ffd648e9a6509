namespace Serialization.Context
{
}
