// Stand-in for Windows Forms, which .NET on Linux lacks: message boxes write to standard error, the game window's form only keeps its state.
using System.Collections.Generic;

namespace System.Windows.Forms
{
	public enum DialogResult
	{
		OK = 1,
	}

	public enum MessageBoxButtons
	{
		OK,
	}

	public enum MessageBoxIcon
	{
		Hand = 16,
	}

	public enum FormWindowState
	{
		Normal,
	}

	public static class MessageBox
	{
		public static DialogResult Show(string text) => Show(text, string.Empty, MessageBoxButtons.OK, MessageBoxIcon.Hand);

		/// <summary>
		/// Writes to standard error and returns OK at once, instead of showing a dialog.
		/// </summary>
		public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
		{
			Console.Error.WriteLine(string.IsNullOrEmpty(caption) ? text : caption + ": " + text);
			return DialogResult.OK;
		}
	}

	public static class Application
	{
		public static void Exit()
		{
			Environment.Exit(0);
		}
	}

	public class Control
	{
		private static readonly Dictionary<IntPtr, Form> forms = new Dictionary<IntPtr, Form>();

		public static Control FromHandle(IntPtr handle)
		{
			lock (forms)
			{
				if (!forms.TryGetValue(handle, out var form))
					forms.Add(handle, form = new Form());
				return form;
			}
		}

		/// <summary>
		/// Does nothing in this stub.
		/// </summary>
		public void Hide()
		{
		}
	}

	public class Form : Control
	{
		public FormWindowState WindowState { get; set; }
	}
}
