using UnityEngine;

/// <summary>
/// The game's leaderboard through the engine's Social API. Creates itself when first asked for
/// and signs the player in as it wakes.
/// </summary>
public class LeaderBoardHandler : Singleton<LeaderBoardHandler>
{
	public const string leaderboardId = "fourblocks_top_score";

	bool isLoggedIn;

	public bool IsLoggedIn {
		get { return isLoggedIn; }
	}

	void Awake()
	{
		Social.localUser.Authenticate (delegate (bool success) {
			isLoggedIn = success;
		});
	}

	public void ReportScore(float score)
	{
		Social.ReportScore ((long)score, leaderboardId, delegate (bool success) {
			if (!success) {
				Debug.LogWarning ("Score not reported");
			}
		});
	}
}
