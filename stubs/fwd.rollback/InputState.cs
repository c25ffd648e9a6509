namespace fwd.rollback
{
	public struct InputState
	{
	}
}
