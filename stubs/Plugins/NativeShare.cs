// Stand-in for the NativeShare device plug-in (not the real one): reports what the share sheet would be given.
using UnityEngine;

public static class NativeShare
{
	public static void Share(string filePath, bool flag, string text)
	{
		EngineHost.Report("NativeShare: share " + filePath + " (flag: " + flag + ", text: \"" + text + "\")");
	}
}
