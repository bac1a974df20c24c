/*
 * Passes error messages on to Unity's Debug.LogError.
 */
using UnityEngine;

namespace LanbeRa
{
	public class Logger
	{
		public static void Error(string message)
		{
			Debug.LogError(message);
		}
	}
};
