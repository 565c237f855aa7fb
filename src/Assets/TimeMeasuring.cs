/*
 * Static stopwatch helper: Start must create the watch before Stop prints the elapsed
 * milliseconds.
 */
using UnityEngine;
using System.Diagnostics;

public static class TimeMeasuring
{
	private static Stopwatch Watch;

	public static void Start ()
	{
		Watch = new Stopwatch ();
		Watch.Start ();
	}

	public static void Stop(string printMsg)
	{
		Watch.Stop ();
		MonoBehaviour.print (printMsg + ": " + Watch.ElapsedMilliseconds);
	}
}
