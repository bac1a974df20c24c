// Stand-in for the Unity engine, which can't be had outside Unity: only the member that this
// library calls. Debug.LogError writes the message as one line to standard error.
using System;

namespace UnityEngine
{
	public class Debug
	{
		public static void LogError(object message)
		{
			Console.Error.WriteLine(message);
		}
	}
};
