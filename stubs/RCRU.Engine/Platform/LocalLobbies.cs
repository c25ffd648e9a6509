// Stand-in for the Steam and GOG Galaxy lobby servers, which both platform stand-ins share: lobbies kept in a folder under the temp
// directory that every instance on this machine sees (no server program). A lobby is a folder named by its id holding "lobby" (owner,
// type, most members), "data" (key=value lines, written by the owner), a file a member ("m.<user>") and a file a chat message
// ("c.<time>.<sender>"). A user's id carries its process id: a user whose process has ended has left, and a lobby whose owner has
// left or ended is gone.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace RCRU.Engine
{
	public sealed class LocalLobbies
	{
		public enum Change { Entered = 1, Left = 2, Message = 3 }

		public struct Event
		{
			public ulong lobby, user;
			public Change change;
			public int message;
		}

		class Membership
		{
			public HashSet<ulong> members;
			public HashSet<string> seen;
		}

		static int users;
		public readonly ulong user;
		public readonly string name;
		readonly string root;
		readonly Random random = new Random();
		readonly Dictionary<ulong, Membership> joined = new Dictionary<ulong, Membership>();
		readonly List<(ulong sender, byte[] body)> messages = new List<(ulong, byte[])>();
		long lastSent;

		public LocalLobbies(string platform, string name)
		{
			this.name = name;
			user = (ulong)Environment.ProcessId << 16 | (uint)++users;
			root = Path.Combine(Path.GetTempPath(), "rcru-lobbies", platform);
			Directory.CreateDirectory(root);
		}

		/// <summary>The user signed in by the environment variable naming it (a new one when the name changes), or null: switched off.</summary>
		public static LocalLobbies SignIn(ref LocalLobbies current, string variable, string platform)
		{
			string name = Environment.GetEnvironmentVariable(variable);
			if (string.IsNullOrEmpty(name))
				return current = null;
			return current = current?.name == name ? current : new LocalLobbies(platform, name);
		}

		static bool Alive(ulong user)
		{
			try
			{
				using (var process = Process.GetProcessById((int)(user >> 16)))
					return !process.HasExited;
			}
			catch (ArgumentException)
			{
				return false;
			}
		}

		string Dir(ulong lobby) => Path.Combine(root, lobby.ToString());

		static void Write(string path, string text)
		{
			File.WriteAllText(path + ".tmp", text);
			File.Move(path + ".tmp", path, true);
		}

		static string Read(string path)
		{
			try
			{
				return File.ReadAllText(path);
			}
			catch (IOException)
			{
				return null;
			}
		}

		IEnumerable<string> Files(ulong lobby, string prefix)
		{
			try
			{
				return Directory.GetFiles(Dir(lobby), prefix + "*").Select(Path.GetFileName).Where(f => !f.EndsWith(".tmp")).ToList();
			}
			catch (IOException)
			{
				return new string[0];
			}
		}

		/// <summary>Owner, type and most members of a lobby that is there; null for one that is gone (whose folder goes too).</summary>
		string[] Info(ulong lobby)
		{
			string[] info = Read(Path.Combine(Dir(lobby), "lobby"))?.Split(' ');
			if (info == null || Alive(ulong.Parse(info[0])))
				return info;
			try
			{
				Directory.Delete(Dir(lobby), true);
			}
			catch (IOException)
			{
			}
			return null;
		}

		public HashSet<ulong> Members(ulong lobby) => Info(lobby) == null ? new HashSet<ulong>() : Files(lobby, "m.").Select(f => ulong.Parse(f.Substring(2))).Where(Alive).ToHashSet();

		public ulong Owner(ulong lobby) => Info(lobby) is string[] info ? ulong.Parse(info[0]) : 0;

		/// <summary>The lobbies there are, with their type, in the order they were made.</summary>
		public IEnumerable<(ulong lobby, int type)> Lobbies() => Directory.GetDirectories(root).OrderBy(Directory.GetCreationTimeUtc)
			.Select(d => ulong.TryParse(Path.GetFileName(d), out ulong lobby) && Info(lobby) is string[] info ? (lobby, int.Parse(info[1])) : (0, 0))
			.Where(l => l.lobby != 0).ToList();

		/// <summary>The lobbies of a type whose data pass the filters (key, value, whether they must be equal or differ).</summary>
		public List<ulong> Find(int type, IEnumerable<(string key, string value, bool equal)> filters) => Lobbies().Where(l => l.type == type)
			.Select(l => l.lobby).Where(l => filters.All(f => (GetData(l, f.key) == f.value) == f.equal)).ToList();

		public ulong Create(int type, int maxMembers)
		{
			ulong lobby = (ulong)random.NextInt64(1, long.MaxValue);
			Directory.CreateDirectory(Dir(lobby));
			Write(Path.Combine(Dir(lobby), "data"), "");
			Write(Path.Combine(Dir(lobby), "lobby"), user + " " + type + " " + maxMembers);
			Join(lobby);
			return lobby;
		}

		public bool Join(ulong lobby)
		{
			string[] info = Info(lobby);
			if (info == null || Members(lobby).Count >= int.Parse(info[2]))
				return false;
			Write(Path.Combine(Dir(lobby), "m." + user), name);
			joined[lobby] = new Membership { members = Members(lobby), seen = Files(lobby, "c.").ToHashSet() };
			return true;
		}

		public void Leave(ulong lobby)
		{
			if (!joined.Remove(lobby))
				return;
			try
			{
				if (Owner(lobby) == user)
					Directory.Delete(Dir(lobby), true);
				else
					File.Delete(Path.Combine(Dir(lobby), "m." + user));
			}
			catch (IOException)
			{
			}
		}

		Dictionary<string, string> Data(ulong lobby) => (Read(Path.Combine(Dir(lobby), "data")) ?? "").Split('\n', StringSplitOptions.RemoveEmptyEntries)
			.Select(line => line.Split('=', 2)).ToDictionary(pair => pair[0], pair => pair[1]);

		public string GetData(ulong lobby, string key) => Data(lobby).TryGetValue(key, out string value) ? value : "";

		public bool SetData(ulong lobby, string key, string value)
		{
			if (Owner(lobby) != user)
				return false;
			var data = Data(lobby);
			data[key] = value;
			Write(Path.Combine(Dir(lobby), "data"), string.Join("\n", data.Select(pair => pair.Key + "=" + pair.Value)));
			return true;
		}

		public bool Send(ulong lobby, byte[] body)
		{
			if (!joined.ContainsKey(lobby))
				return false;
			lastSent = Math.Max(lastSent + 1, DateTime.UtcNow.Ticks);
			string path = Path.Combine(Dir(lobby), "c." + lastSent.ToString("D20") + "." + user);
			try
			{
				File.WriteAllBytes(path + ".tmp", body);
				File.Move(path + ".tmp", path);
				return true;
			}
			catch (IOException)
			{
				return false;
			}
		}

		/// <summary>A message Poll reported, by its number.</summary>
		public byte[] Message(int message, out ulong sender)
		{
			bool known = message >= 0 && message < messages.Count;
			sender = known ? messages[message].sender : 0;
			return known ? messages[message].body : new byte[0];
		}

		/// <summary>Copies as much of a message as the buffer takes; gives back the length copied.</summary>
		public int CopyMessage(int message, byte[] buffer, int size, out ulong sender)
		{
			byte[] body = Message(message, out sender);
			int length = Math.Min(body.Length, size);
			Array.Copy(body, buffer, length);
			return length;
		}

		/// <summary>What happened in the lobbies this user is in since the last poll: members entered or left (not this user), messages
		/// (this user's own too).</summary>
		public List<Event> Poll()
		{
			var events = new List<Event>();
			foreach (var (lobby, membership) in joined.ToList())
			{
				var members = Members(lobby);
				foreach (ulong member in members.Except(membership.members))
					events.Add(new Event { lobby = lobby, user = member, change = Change.Entered });
				foreach (ulong member in membership.members.Except(members).Where(m => m != user))
					events.Add(new Event { lobby = lobby, user = member, change = Change.Left });
				membership.members = members;
				foreach (string file in Files(lobby, "c.").Except(membership.seen).OrderBy(f => f, StringComparer.Ordinal))
				{
					membership.seen.Add(file);
					try
					{
						messages.Add((ulong.Parse(file.Split('.')[2]), File.ReadAllBytes(Path.Combine(Dir(lobby), file))));
						events.Add(new Event { lobby = lobby, user = messages[messages.Count - 1].sender, change = Change.Message, message = messages.Count - 1 });
					}
					catch (IOException)
					{
					}
				}
				if (!members.Contains(user))
					joined.Remove(lobby); // closed
			}
			return events;
		}
	}
}
