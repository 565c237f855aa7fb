// The start: builds the scene, then runs the player loop as Unity would, until the game quits
// (PopupMainmenu.Exit_Click -> Application.Quit) or standard input closes. It prints what the
// screen shows: each popup that opens, with the texts of its Text components.
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

static class Program
{
	static int Main()
	{
		bool inputClosed = false;
		Thread reader = new Thread(() => { while (Console.In.ReadLine() != null) { } inputClosed = true; });
		reader.IsBackground = true;
		reader.Start();

		Scene.Build();
		HashSet<PopupGeneral> shown = new HashSet<PopupGeneral>();
		List<PopupGeneral> opened = new List<PopupGeneral>();
		do
		{
			PlayerLoop.Frame();
			// A popup is printed a frame after it opens, once its Start has run.
			foreach (PopupGeneral popup in opened)
				if (popup != null)
				{
					Console.WriteLine("[" + popup.GetType().Name + "]");
					foreach (Text text in popup.GetComponentsInChildren<Text>())
						if (!string.IsNullOrEmpty(text.text))
							Console.WriteLine("  " + text.text);
				}
			opened.Clear();
			foreach (PopupGeneral popup in Can_Popups_Code.Instance.ActivePopups)
				if (shown.Add(popup))
					opened.Add(popup);
			Thread.Sleep((int)(Time.deltaTime * 1000));
		}
		while (!Application.QuitRequested && !(inputClosed && opened.Count == 0));
		return 0;
	}
}
