namespace fwd.rollback
{
}
