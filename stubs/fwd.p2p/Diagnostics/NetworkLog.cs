// Stand-in for the maker's fwd.p2p library: the network log (to the engine log and an on-screen console) and the bad network simulation presets.
using System;
using NetworkXNA;

namespace fwd.p2p.Diagnostics
{
	public class DuplexNetworkLogHandler
	{
		readonly SimpleConsoleWriter consoleWriter;

		public DuplexNetworkLogHandler(SimpleConsoleWriter consoleWriter)
		{
			this.consoleWriter = consoleWriter;
		}

		public void HandleLine(string line)
		{
			RCRU.Engine.Log.Current.Info("[net] " + line);
			consoleWriter?.WriteLine(line);
		}
	}

	public class BadNetworkSimulation
	{
		public double packetLoss;
	}

	public static class BadNetworkSimulationPresets
	{
		public static BadNetworkSimulation GetPreset(this int preset)
		{
			return preset <= 0 ? null : new BadNetworkSimulation { packetLoss = Math.Min(0.5, preset * 0.1) };
		}
	}
}
