namespace PNCL
{
}
