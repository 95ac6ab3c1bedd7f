using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace MelodyEscape
{
	/// <summary>
	/// Accepts files dropped on the game window. Filenames holds the files of the last drop, in the
	/// order given, and FileDragged is raised after each drop.
	/// </summary>
	public class DragDropHandler
	{
		public event EventHandler FileDragged;

		public List<string> Filenames = new List<string>();

		private Form form;

		public DragDropHandler(IntPtr windowHandle)
		{
			RefreshStatus(windowHandle);
		}

		/// <summary>
		/// Attaches to the form behind the handle; called again when the window is recreated.
		/// </summary>
		public void RefreshStatus(IntPtr windowHandle)
		{
			Form newForm = Control.FromHandle(windowHandle) as Form;

			if (newForm != form)
			{
				if (form != null)
				{
					form.DragEnter -= OnDragEnter;
					form.DragDrop -= OnDragDrop;
				}

				form = newForm;

				if (form != null)
				{
					form.DragEnter += OnDragEnter;
					form.DragDrop += OnDragDrop;
				}
			}

			if (form != null)
			{
				form.AllowDrop = true;
			}
		}

		private void OnDragEnter(object sender, DragEventArgs e)
		{
			e.Effect = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
		}

		private void OnDragDrop(object sender, DragEventArgs e)
		{
			string[] files = e.Data.GetData(DataFormats.FileDrop) as string[];

			if (files != null && files.Length > 0)
			{
				Filenames = new List<string>(files);

				if (FileDragged != null)
				{
					FileDragged(this, EventArgs.Empty);
				}
			}
		}
	}
}
