// Stand-in for the maker's fwd.rollback library: steps the game in lockstep with the peers of a P2PNetwork game.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using fwd.p2p;
using RCRU.Engine;
using RCRU.Engine.Unlocks;
using Serialization;
using Serialization.Context;

namespace fwd.rollback
{
	// The host gathers every player's input for a frame, steps it and sends the whole frame to the clients, which step it too;
	// players join and leave at a frame every peer agrees on, and a joining client starts from the host's game state at its join
	// frame. Ahead of the frames so agreed, each peer steps its own newest input at once, guessing the others' (their last
	// agreed input), and rolls back to a snapshot where a guess was wrong. Every CheckInterval frames the peers compare their
	// game state snapshots; where they differ, both sides hand them to IAcceptsDesyncDumps (once a peer).
	public class RollbackDriver
	{
		public static readonly TimeSpan FrameTime = TimeSpan.FromTicks(166667);
		const int InputDelay = 3, MaxAhead = 10, CheckInterval = 120, MaxFramesPerPacket = 60, KeepFrames = 600, ChunkSize = 1024, StateChunkSize = 8192;
		static readonly int InputSize = System.Runtime.CompilerServices.Unsafe.SizeOf<InputState>();

		class PlayerEvent
		{
			public int seq, frame, player;
			public bool join, applied;
			public string name;
			public byte[] data;
		}

		class Guess
		{
			public byte[] state;
			public MultiInputState lastInput, input;
		}

		class Remote
		{
			public int frameAck, eventAck, inputUpTo, checkedFrame = -1, desyncFrame = -1, received, joinFrame, stateAck;
			public byte[] lastGood, localSnapshot, remoteSnapshot, joinState;
			public HashSet<int> chunks;
		}

		readonly GameStateManager gameStateManager;
		readonly IAcceptsDesyncDumps desyncDumps;
		readonly P2PNetwork network;
		public int LocalInputSourceIndex = 0;

		int localPlayer = -1;
		bool isHost;
		int simFrame, inputFrame, startFrame, predFrame, steppedUpTo, receivedUpTo, inputAck, lastEventSeq = -1, hashFrame = -1, dumpedFrame = -1, nextChunkSend, joinStateReceived = -1;
		byte[] hash, joinState;
		TimeSpan accumulated;
		readonly bool[] active = new bool[4];
		readonly string[] names = new string[4];
		readonly byte[][] joinData = new byte[4][];
		readonly Dictionary<int, InputState>[] inputs = Enumerable.Range(0, 4).Select(i => new Dictionary<int, InputState>()).ToArray();
		readonly Dictionary<int, MultiInputState> frames = new Dictionary<int, MultiInputState>();
		readonly List<PlayerEvent> events = new List<PlayerEvent>();
		readonly Remote[] remotes = new Remote[4];
		readonly Dictionary<int, byte[]> snapshots = new Dictionary<int, byte[]>();
		readonly Dictionary<int, Guess> guesses = new Dictionary<int, Guess>(); // the frames from simFrame to predFrame, stepped on a guess
		bool snapshotsFailed;

		public RollbackDriver(GameStateManager gameStateManager, IAcceptsDesyncDumps desyncDumps, P2PNetwork network, int ticksPerFrame)
		{
			this.gameStateManager = gameStateManager;
			this.desyncDumps = desyncDumps;
			this.network = network;
		}

		bool Started { get { return localPlayer >= 0; } }
		internal int PlayerCount { get { return names.Count(n => n != null); } }
		internal int FreePlayerIndex { get { return Enumerable.Range(0, 4).Where(p => names[p] == null && !active[p]).DefaultIfEmpty(-1).First(); } }

		public void Update(TimeSpan elapsedTime, MultiInputState localInput)
		{
			if (!Started)
				return;
			accumulated += elapsedTime;
			for (int ticks = 0; accumulated >= FrameTime && ticks < 4; ticks++)
			{
				accumulated -= FrameTime;
				// MaxAhead frames ahead we wait for the others, but a change of our input is never dropped (the screens act on it now)
				if (inputFrame < simFrame + MaxAhead || !inputs[localPlayer].TryGetValue(inputFrame - 1, out var last) || last.buttons != localInput[LocalInputSourceIndex].buttons)
					inputs[localPlayer][inputFrame++] = localInput[LocalInputSourceIndex];
				for (int steps = 0; steps < 2 && CanSimulate(); steps++)
					Simulate();
			}
			while (predFrame < inputFrame && joinStateReceived < 0 && !snapshotsFailed)
				Predict();
			if (accumulated > FrameTime)
				accumulated = FrameTime;
			network.SendFrames(this);
		}

		bool CanSimulate()
		{
			if (events.Any(e => !e.applied && e.frame <= simFrame))
				RollBack(simFrame);
			ApplyEvents(simFrame);
			if (!isHost)
				return joinStateReceived < 0 && frames.ContainsKey(simFrame);
			for (int p = 0; p < 4; p++)
				if (active[p] && !inputs[p].ContainsKey(simFrame))
					return false;
			return true;
		}

		void Simulate()
		{
			int f = simFrame;
			MultiInputState frame;
			if (isHost)
			{
				frame = default(MultiInputState);
				for (int p = 0; p < 4; p++)
					if (active[p])
						frame[p] = inputs[p][f];
				frames[f] = frame;
				foreach (var remote in remotes.Where(r => r != null && r.joinFrame == f && r.joinState == null))
					remote.joinState = WriteJoinState();
			}
			else
				frame = frames[f];
			if (f < predFrame && !guesses[f].input.Equals(frame))
				RollBack(f);
			if (f == predFrame)
				Step(frame);
			simFrame++;
			guesses.Remove(f);
			frames.Remove(f - KeepFrames);
			for (int p = 0; p < 4; p++)
				inputs[p].Remove(f - KeepFrames);
			if (f % CheckInterval == 0 && f > startFrame && !snapshotsFailed && PlayerCount > 1)
				CheckState(f);
		}

		void Step(MultiInputState frame)
		{
			gameStateManager.Update(frame, predFrame >= steppedUpTo);
			steppedUpTo = Math.Max(steppedUpTo, ++predFrame);
		}

		// our own input at once, the others' as last agreed
		void Predict()
		{
			var state = Snapshot();
			if (state == null)
				return;
			frames.TryGetValue(simFrame - 1, out var agreed);
			var frame = default(MultiInputState);
			for (int p = 0; p < 4; p++)
				if (active[p])
					frame[p] = inputs[p].TryGetValue(predFrame, out var input) ? input : agreed[p];
			guesses[predFrame] = new Guess { state = state, lastInput = gameStateManager.lastInput, input = frame };
			Step(frame);
		}

		void RollBack(int frame)
		{
			if (frame >= predFrame)
				return;
			var guess = guesses[frame];
			Restore(new BinaryReader(new MemoryStream(guess.state)));
			gameStateManager.lastInput = guess.lastInput;
			predFrame = frame;
		}

		void Restore(BinaryReader br)
		{
			var state = gameStateManager.GameState;
			Field.Deserialize(new DeserializeContext(br, gameStateManager.definitionTable), br, ref state);
			gameStateManager.ReplaceGameState(state);
		}

		#region Players

		internal void StartHost(string playerName, byte[] playerData)
		{
			isHost = true;
			ScheduleJoin(0, playerName, playerData);
			remotes[0] = null; // the host is no remote of its own
			Begin(0, 0);
		}

		void Begin(int player, int frame)
		{
			localPlayer = player;
			simFrame = inputFrame = startFrame = predFrame = steppedUpTo = frame;
			guesses.Clear();
			receivedUpTo = inputAck = frame - 1;
			for (int i = 0; i < InputDelay; i++)
				inputs[player][inputFrame++] = default(InputState);
		}

		internal void ScheduleJoin(int player, string playerName, byte[] playerData)
		{
			names[player] = playerName ?? "";
			joinData[player] = playerData;
			events.Add(new PlayerEvent { seq = events.Count, frame = inputFrame, player = player, join = true, name = names[player], data = playerData });
			remotes[player] = new Remote { frameAck = inputFrame - 1, eventAck = events.Count, inputUpTo = inputFrame - 1, joinFrame = inputFrame };
		}

		internal void ScheduleLeave(int player)
		{
			if (names[player] == null)
				return;
			names[player] = null;
			joinData[player] = null;
			remotes[player] = null;
			events.Add(new PlayerEvent { seq = events.Count, frame = simFrame, player = player });
		}

		void ApplyEvents(int frame)
		{
			foreach (var e in events)
			{
				if (e.applied || e.frame > frame)
					continue;
				e.applied = true;
				active[e.player] = e.join;
				if (!isHost)
					names[e.player] = e.join ? e.name : null;
				inputs[e.player].Keys.Where(f => f < frame || !e.join).ToList().ForEach(f => inputs[e.player].Remove(f));
				if (!isHost && e.frame <= startFrame)
					continue; // the host's state at our join frame has it already
				if (e.join)
					AddPlayer(e.player, e.data);
				else
					gameStateManager.LocalRemovePlayer(e.player);
			}
		}

		void AddPlayer(int player, byte[] data)
		{
			gameStateManager.LocalRemovePlayer(player);
			var pjd = PlayerJoinData.DeserializePJD(data);
			if (pjd != null)
				gameStateManager.LocalAddPlayer(player, pjd.unlockCollection, pjd.selectedCharacter.characterType, pjd.selectedCharacter.skinIndex);
			else
				gameStateManager.LocalAddPlayer(player, new UnlockCollection(), CharacterType.Alex, 0);
		}

		internal byte[] ApplicationData()
		{
			var data = new byte[DiscoveryData.Size];
			DiscoveryData.Write(data, gameStateManager.GameState);
			return data;
		}

		// host: what a joining client needs to start at its join frame
		internal void WriteWelcome(BinaryWriter bw, int player)
		{
			var state = gameStateManager.GameState;
			bw.Write(events.Last(e => e.player == player && e.join).frame);
			bw.Write(events.Count - 1);
			bw.Write(state.definitions.levels.FirstOrDefault(l => l.Value == state.currentLevel).Key ?? "");
			bw.Write((byte)PlayerCount);
			for (int p = 0; p < 4; p++)
			{
				if (names[p] != null)
				{
					bw.Write((byte)p);
					bw.Write(names[p]);
					WriteBytes(bw, joinData[p]);
				}
			}
		}

		internal void ReceiveWelcome(BinaryReader br, int player)
		{
			int frame = br.ReadInt32();
			lastEventSeq = br.ReadInt32();
			var state = gameStateManager.GameState;
			if (state.definitions.levels.TryGetValue(br.ReadString(), out var level) && level != state.currentLevel)
			{
				state.FillUpdateContextNoInput(gameStateManager.updateContext);
				state.SetAsCurrentLevel(level, null, gameStateManager.updateContext);
			}
			gameStateManager.LocalRemoveAllPlayers();
			for (int count = br.ReadByte(); count > 0; count--)
			{
				int p = br.ReadByte();
				names[p] = br.ReadString();
				joinData[p] = ReadBytes(br);
				active[p] = true;
				AddPlayer(p, joinData[p]);
			}
			Begin(player, frame);
			joinStateReceived = 0;
		}

		// host: the state a joining client starts from (before its join frame is stepped), with the input of the frame before
		byte[] WriteJoinState()
		{
			var stream = new MemoryStream();
			var bw = new BinaryWriter(stream);
			frames.TryGetValue(simFrame - 1, out var last);
			for (int p = 0; p < 4; p++)
				WriteInput(bw, last[p]);
			bw.Write(SnapshotBefore(simFrame) ?? new byte[0]);
			return stream.ToArray();
		}

		// client: take the host's state as ours
		void ReadJoinState()
		{
			var br = new BinaryReader(new MemoryStream(joinState));
			var last = default(MultiInputState);
			for (int p = 0; p < 4; p++)
				last[p] = ReadInput(br);
			gameStateManager.lastInput = last;
			if (br.BaseStream.Position < joinState.Length)
				Restore(br);
			joinState = null;
			joinStateReceived = -1;
			network.Log("Took the host's game state at frame " + simFrame);
		}

		#endregion

		#region Frame messages

		// client -> host: its own inputs not yet acknowledged, and its latest state hash
		internal void WriteClientInputs(BinaryWriter bw)
		{
			bw.Write(receivedUpTo);
			bw.Write(lastEventSeq);
			int first = Math.Max(inputAck + 1, inputFrame - MaxFramesPerPacket);
			bw.Write(first);
			bw.Write((byte)(inputFrame - first));
			for (int f = first; f < inputFrame; f++)
				WriteInput(bw, inputs[localPlayer][f]);
			bw.Write(hashFrame);
			if (hashFrame >= 0)
				bw.Write(hash);
			bw.Write(joinStateReceived < 0 ? int.MaxValue : joinStateReceived);
		}

		internal void ReceiveClientInputs(BinaryReader br, int player)
		{
			var remote = remotes[player];
			if (remote == null)
				return;
			remote.frameAck = Math.Max(remote.frameAck, br.ReadInt32());
			remote.eventAck = Math.Max(remote.eventAck, br.ReadInt32() + 1);
			int first = br.ReadInt32();
			for (int count = br.ReadByte(), f = first; count > 0; count--, f++)
			{
				var input = ReadInput(br);
				if (f >= simFrame)
					inputs[player][f] = input;
			}
			while (remote.inputUpTo + 1 < simFrame || inputs[player].ContainsKey(remote.inputUpTo + 1))
				remote.inputUpTo++;
			int frame = br.ReadInt32();
			if (frame >= 0)
				CompareState(remote, frame, br.ReadBytes(16));
			remote.stateAck = Math.Max(remote.stateAck, br.ReadInt32());
		}

		// host -> client: the frames and player events it has not acknowledged, and whether its state differed
		internal void WriteHostFrames(BinaryWriter bw, int player)
		{
			var remote = remotes[player];
			bw.Write(remote.inputUpTo);
			int first = remote.frameAck + 1, count = Math.Min(simFrame - first, MaxFramesPerPacket);
			bw.Write(first);
			bw.Write((byte)Math.Max(count, 0));
			for (int f = first; f < first + count; f++)
				for (int p = 0; p < 4; p++)
					WriteInput(bw, frames[f][p]);
			var unsent = events.Skip(remote.eventAck).ToList();
			bw.Write((byte)unsent.Count);
			foreach (var e in unsent)
			{
				bw.Write(e.seq);
				bw.Write(e.frame);
				bw.Write((byte)e.player);
				bw.Write(e.join);
				if (e.join)
				{
					bw.Write(e.name);
					WriteBytes(bw, e.data);
				}
			}
			bw.Write(remote.desyncFrame);
			// the join state, a chunk a packet until the client has it all
			bool sending = remote.joinState != null && remote.stateAck < remote.joinState.Length;
			bw.Write(sending ? remote.joinState.Length : -1);
			if (sending)
			{
				bw.Write(remote.stateAck);
				WriteBytes(bw, remote.joinState.Skip(remote.stateAck).Take(StateChunkSize).ToArray());
			}
		}

		internal void ReceiveHostFrames(BinaryReader br)
		{
			inputAck = Math.Max(inputAck, br.ReadInt32());
			int first = br.ReadInt32();
			for (int count = br.ReadByte(), f = first; count > 0; count--, f++)
			{
				var frame = default(MultiInputState);
				for (int p = 0; p < 4; p++)
					frame[p] = ReadInput(br);
				if (f >= simFrame)
					frames[f] = frame;
			}
			while (receivedUpTo + 1 < simFrame || frames.ContainsKey(receivedUpTo + 1))
				receivedUpTo++;
			for (int count = br.ReadByte(); count > 0; count--)
			{
				var e = new PlayerEvent { seq = br.ReadInt32(), frame = br.ReadInt32(), player = br.ReadByte(), join = br.ReadBoolean() };
				if (e.join)
				{
					e.name = br.ReadString();
					e.data = ReadBytes(br);
				}
				if (e.seq == lastEventSeq + 1)
				{
					lastEventSeq++;
					events.Add(e);
				}
			}
			int desyncFrame = br.ReadInt32();
			if (desyncFrame >= 0)
				SendSnapshot(desyncFrame);
			int stateLength = br.ReadInt32();
			if (stateLength < 0)
				return;
			int offset = br.ReadInt32();
			var chunk = ReadBytes(br);
			if (joinStateReceived != offset || offset + chunk.Length > stateLength)
				return;
			joinState = joinState ?? new byte[stateLength];
			chunk.CopyTo(joinState, offset);
			joinStateReceived += chunk.Length;
			if (joinStateReceived == stateLength)
				ReadJoinState();
		}

		static void WriteInput(BinaryWriter bw, InputState input)
		{
			bw.Write(MemoryMarshal.AsBytes(MemoryMarshal.CreateReadOnlySpan(ref input, 1)));
		}

		static InputState ReadInput(BinaryReader br)
		{
			return MemoryMarshal.Read<InputState>(br.ReadBytes(InputSize));
		}

		internal static void WriteBytes(BinaryWriter bw, byte[] data)
		{
			bw.Write(data == null ? -1 : data.Length);
			if (data != null)
				bw.Write(data);
		}

		internal static byte[] ReadBytes(BinaryReader br)
		{
			int length = br.ReadInt32();
			return length < 0 ? null : br.ReadBytes(length);
		}

		#endregion

		#region Desync

		byte[] Snapshot()
		{
			try
			{
				var state = gameStateManager.GameState;
				var stream = new MemoryStream();
				var writer = new BinaryWriter(stream);
				Field.Serialize(new SerializeContext(writer, false, gameStateManager.definitionTable), writer, ref state);
				return stream.ToArray();
			}
			catch (Exception e)
			{
				network.Log("State snapshots disabled: " + e.Message);
				snapshotsFailed = true;
				return null;
			}
		}

		// the state before a frame is stepped, once it was stepped on a guess
		byte[] SnapshotBefore(int frame)
		{
			return frame < predFrame ? guesses[frame].state : Snapshot();
		}

		void CheckState(int frame)
		{
			var snapshot = SnapshotBefore(frame + 1);
			if (snapshot == null)
				return;
			snapshots[frame] = snapshot;
			snapshots.Remove(frame - 8 * CheckInterval);
			hashFrame = frame;
			hash = MD5.HashData(snapshot);
		}

		// host: a client's hash for a frame both have stepped
		void CompareState(Remote remote, int frame, byte[] remoteHash)
		{
			if (frame <= remote.checkedFrame || remote.desyncFrame >= 0 || !snapshots.TryGetValue(frame, out var snapshot))
				return;
			remote.checkedFrame = frame;
			if (MD5.HashData(snapshot).AsSpan().SequenceEqual(remoteHash))
			{
				remote.lastGood = snapshot;
				return;
			}
			network.Log("Desync at frame " + frame);
			remote.desyncFrame = frame;
			remote.localSnapshot = snapshot;
			desyncDumps.ExportSimpleDesyncFrame(snapshot);
		}

		// client: the host found a difference at this frame; dump and send our snapshot of it
		void SendSnapshot(int frame)
		{
			if (!snapshots.TryGetValue(frame, out var snapshot))
				return;
			if (dumpedFrame != frame)
			{
				dumpedFrame = frame;
				network.Log("Desync at frame " + frame);
				desyncDumps.ExportSimpleDesyncFrame(snapshot);
			}
			if (simFrame < nextChunkSend)
				return;
			nextChunkSend = simFrame + 30;
			for (int offset = 0; offset < snapshot.Length; offset += ChunkSize)
			{
				var bw = network.BeginPacket(P2PNetwork.SnapshotChunk);
				bw.Write(frame);
				bw.Write(snapshot.Length);
				bw.Write(offset);
				WriteBytes(bw, snapshot.Skip(offset).Take(ChunkSize).ToArray());
				network.SendToHost();
			}
		}

		// host: part of a client's snapshot of the frame where the states differed
		internal void ReceiveSnapshotChunk(BinaryReader br, int player)
		{
			var remote = remotes[player];
			int frame = br.ReadInt32(), length = br.ReadInt32(), offset = br.ReadInt32();
			var chunk = ReadBytes(br);
			if (remote == null || frame != remote.desyncFrame || offset + chunk.Length > length)
				return;
			if (remote.remoteSnapshot == null || remote.remoteSnapshot.Length != length)
			{
				remote.remoteSnapshot = new byte[length];
				remote.chunks = new HashSet<int>();
				remote.received = 0;
			}
			if (!remote.chunks.Add(offset))
				return;
			chunk.CopyTo(remote.remoteSnapshot, offset);
			remote.received += chunk.Length;
			if (remote.received < length)
				return;
			desyncDumps.ExportComparativeDesyncDump(remote.lastGood, remote.localSnapshot, remote.remoteSnapshot);
			remote.desyncFrame = -1;
			remote.checkedFrame = int.MaxValue; // one dump a peer
		}

		#endregion
	}
}
