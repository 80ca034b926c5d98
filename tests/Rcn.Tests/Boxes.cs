using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace CalvoTia.RC.Tests
{
	/// <summary>
	/// Presses OK on each message box that the code under test shows, as a user would, and
	/// records its caption and text.
	/// </summary>
	internal static class Boxes
	{
		internal static List<(string Caption, string Text)> Run(Action call)
		{
			var seen = new List<(string Caption, string Text)>();
			using (var timer = new Timer { Interval = 50 })
			{
				timer.Tick += (s, e) =>
				{
					foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
					{
						if (!form.Visible) continue;
						FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
						seen.Add((form.Text, text?.GetValue(form) as string));
						form.AcceptButton.PerformClick();
					}
				};
				timer.Start();
				call();
			}
			return seen;
		}

		/// <summary>A new generator, with OK pressed on the trial notice where it shows.</summary>
		internal static Rcn NewRcn()
		{
			Rcn rcn = null;
			Run(() => rcn = new Rcn());
			return rcn;
		}
	}
}
