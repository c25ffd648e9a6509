namespace fwd.rollback.input
{
}
