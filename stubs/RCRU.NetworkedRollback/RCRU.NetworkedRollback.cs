namespace RCRU.NetworkedRollback
{
}
