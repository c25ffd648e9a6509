namespace fwd.rollback
{
	public class RollbackDriver
	{
	}
}
