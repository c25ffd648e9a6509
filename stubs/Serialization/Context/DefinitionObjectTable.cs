namespace Serialization.Context
{
	public class DefinitionObjectTable
	{
	}
}
