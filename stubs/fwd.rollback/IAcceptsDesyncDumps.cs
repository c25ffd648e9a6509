namespace fwd.rollback
{
	public interface IAcceptsDesyncDumps
	{
	}
}
