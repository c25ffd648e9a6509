// Stand-in for the RCRU engine: how wanted by the police the players are, and the weather of a level.
namespace RCRU.Engine
{
	public enum WantedLevel : byte
	{
		Clear,
		NotWanted = Clear,
		Warning,
		One,
		Two,
		Three,
		Four,
		Max,
	}

	public enum WeatherType : byte
	{
		Clear,
		Raining,
		Snowing,
	}
}
