namespace Galaxy.Api
{
	public enum FailureReason
	{
	}
}
