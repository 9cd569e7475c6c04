// Stand-in for the engine's Social API and the sign-in and leaderboard service behind it
// (UnityEngine.Social, UnityEngine.SocialPlatforms): a local player signs in; ReportScore records
// the score and writes it to the log.
using System;
using System.Collections.Generic;

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		bool authenticated { get; }
		void Authenticate(Action<bool> callback);
	}
}

namespace UnityEngine
{
	using UnityEngine.SocialPlatforms;

	public static class Social
	{
		class LocalUser : ILocalUser
		{
			public bool authenticated { get; private set; }

			public void Authenticate(Action<bool> callback)
			{
				authenticated = true;
				callback(true);
			}
		}

		static ILocalUser user = new LocalUser();
		static Dictionary<string, long> scores = new Dictionary<string, long>();

		public static ILocalUser localUser { get { return user; } }

		public static void ReportScore(long score, string board, Action<bool> callback)
		{
			bool ok = user.authenticated;
			if (ok) {
				scores[board] = score;
				Debug.Write("leaderboard: " + board + " " + score);
			}
			callback(ok);
		}
	}
}
