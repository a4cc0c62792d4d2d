// Facebook.Unity SDK (FB, AccessToken, results, delegates): plain stand-in; init completes, nobody is logged in, login, share and graph calls report failure.
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
	public delegate void InitDelegate();

	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public enum HttpMethod
	{
		GET
	}

	public interface IResult
	{
		string Error { get; }
		bool Cancelled { get; }
		string RawResult { get; }
	}

	public interface ILoginResult : IResult
	{
	}

	public interface IShareResult : IResult
	{
	}

	public interface IGraphResult : IResult
	{
	}

	public class ResultBase : ILoginResult, IShareResult, IGraphResult
	{
		public string Error { get; private set; }
		public bool Cancelled { get; private set; }
		public string RawResult { get; private set; }

		internal ResultBase(string error)
		{
			Error = error;
		}
	}

	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get; private set; }

		public IEnumerable<string> Permissions { get; private set; }
		public DateTime ExpirationTime { get; private set; }
	}

	public static class FB
	{
		private const string NOT_AVAILABLE = "Facebook is not available";

		public static bool IsInitialized { get; private set; }

		public static bool IsLoggedIn
		{
			get { return AccessToken.CurrentAccessToken != null; }
		}

		public static void Init(InitDelegate onInitComplete)
		{
			IsInitialized = true;
			if (onInitComplete != null)
			{
				onInitComplete();
			}
		}

		public static void ActivateApp()
		{
		}

		/// <summary>
		/// Here and in API and FeedShare, the callback runs before the call returns, with only
		/// Error set, so Cancelled is false and RawResult is null. The real SDK answers later, once
		/// its dialog or request ends.
		/// </summary>
		public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			callback(new ResultBase(NOT_AVAILABLE));
		}

		public static void LogOut()
		{
		}

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
		{
			callback(new ResultBase(NOT_AVAILABLE));
		}

		public static void FeedShare(string toId, Uri link, string linkName, string linkCaption, string linkDescription, Uri picture, string mediaSource, FacebookDelegate<IShareResult> callback)
		{
			callback(new ResultBase(NOT_AVAILABLE));
		}
	}
}
