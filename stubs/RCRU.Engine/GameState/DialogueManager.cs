// Stand-in for the RCRU engine: a queue of dialogue lines typed out a few characters a frame; expiring lines give way after a while.
using System.Collections.Generic;
using RCRU.Engine.LocalData;

namespace RCRU.Engine
{
	public class DialogueManager : IDialogueProvider
	{
		private readonly Queue<Dialogue> pending = new Queue<Dialogue>();

		public Dialogue CurrentLine { get; private set; }
		public int Index { get; private set; }
		public int Ticks { get; private set; }
		public bool FinishedTyping { get; private set; }

		public bool HasPendingDialog
		{
			get { return pending.Count > 0; }
		}

		public int GetPhraseExpirationTicks(byte typeSpeed)
		{
			return typeSpeed == (byte)TypingSpeed.Slow ? 240 : typeSpeed == (byte)TypingSpeed.Fast ? 120 : 180;
		}

		public void Add(Dialogue dialogue)
		{
			if (dialogue != null)
			{
				pending.Enqueue(dialogue);
			}
		}

		public void Clear()
		{
			pending.Clear();
			CurrentLine = null;
			Index = 0;
			Ticks = 0;
			FinishedTyping = false;
		}

		public void Tick(RCRUGameState gameState, TypingSpeed typeSpeed)
		{
			if (CurrentLine == null || (FinishedTyping && pending.Count > 0 && Ticks > GetPhraseExpirationTicks((byte)typeSpeed)))
			{
				if (pending.Count == 0)
				{
					return;
				}
				CurrentLine = pending.Dequeue();
				Index = 0;
				Ticks = 0;
				FinishedTyping = false;
			}
			if (!FinishedTyping)
			{
				Index += typeSpeed == TypingSpeed.Fast ? 3 : typeSpeed == TypingSpeed.Slow ? 1 : 2;
				if (Index >= CurrentLine.Length)
				{
					FinishedTyping = true;
					Ticks = 0;
				}
			}
			else
			{
				Ticks++;
			}
		}
	}
}
