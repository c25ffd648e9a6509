namespace NetCommon
{
}
