// Stand-in for the RCRU engine: what a dialogue drawer reads of the line being typed out.
namespace RCRU.Engine
{
	public interface IDialogueProvider
	{
		Dialogue CurrentLine { get; }
		int Index { get; }
		int Ticks { get; }
		bool FinishedTyping { get; }
		bool HasPendingDialog { get; }
		int GetPhraseExpirationTicks(byte typeSpeed);
	}
}
