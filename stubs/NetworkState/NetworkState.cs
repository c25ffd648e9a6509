namespace NetworkState
{
}
