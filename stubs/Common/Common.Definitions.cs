namespace Common.Definitions
{
}
