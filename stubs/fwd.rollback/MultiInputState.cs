namespace fwd.rollback
{
	public struct MultiInputState
	{
	}
}
