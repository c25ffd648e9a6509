using System.Collections.Generic;

/// <summary>
/// Holds one shared static map of string keys to integers, which starts as null.
/// </summary>
internal class SettingsStore
{
	internal static Dictionary<string, int> Settings;
}
