// UnityEngine.WWW: plain stand-in that reaches no network; every request is done at once and reports an error.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		public WWW(string url) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers) { }
		public static string EscapeURL(string s) { return Uri.EscapeDataString(s).Replace("%20", "+"); }
		public string error { get { return "Cannot connect to destination host"; } }
		public string text { get { return ""; } }
		public Texture2D texture { get { return new Texture2D(8, 8); } }
		public override bool keepWaiting { get { return false; } }
		public void Dispose() { }
	}
}
