/*
 * Asks whether to remove a server entry from the local list, naming the server in the message.
 * Confirm removes the entry and saves the list, while cancel only dismisses.
 */
using Common;
using RCRU.Configuration;
using RCRU.Engine;
using RCRU.Engine.LocalData;
using RCRU.Engine.UI;

namespace RCRU.Screens.Modals
{
	internal class DeleteServerModal : ModalMenu
	{
		private readonly LocalScreen screen;
		private readonly LocalServerList servers;
		private readonly ServerEntry server;

		/// <summary>
		/// The localized DeleteServer string is used as a format, and the server's friendly name
		/// fills its first argument.
		/// </summary>
		public override string GetMessageText(Definitions definitions, Language language)
		{
			return string.Format(
				definitions.GetSingleString(MessageTags, language),
				this.server.friendlyName);
		}

		public override string MessageTags => Symbols.DeleteServer;

		public DeleteServerModal(LocalScreen screen, LocalServerList servers, ServerEntry server, int width, int height) : base(width, height)
		{
			this.screen = screen;
			this.servers = servers;
			this.server = server;
		}

		public override TransitionDirection OnConfirm(IReadOnlyContext context)
		{
			// Saving needs a language, so it falls back to EnUs when no local settings are
			// available.
			Language language;
			if (!context.TryGetLocalSettings(out LocalSettings localSettings))
			{
				language = Language.EnUs;
			}
			else
			{
				language = localSettings.language;
			}

			// Removed before saving, so the saved list no longer holds the entry.
			servers.Remove(server);
			servers.Save(context.Definitions, language);

			screen.ScreenManager.DismissModal();
			return base.OnConfirm(context);
		}

		public override TransitionDirection OnCancel(IReadOnlyContext localContext)
		{
			screen.ScreenManager.DismissModal();
			return base.OnCancel(localContext);
		}
	}
}
