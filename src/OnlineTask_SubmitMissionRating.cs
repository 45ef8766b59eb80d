using System.Collections;

/// <summary>
/// Sends the player's rating of a mission. Rating may be changed while the task waits in the
/// queue; on success the save game marks that rating submitted.
/// </summary>
public class OnlineTask_SubmitMissionRating : OnlineTask
{
	public OnlineTask_SubmitMissionRating(string missionId, int rating)
	{
		MissionId = missionId;
		Rating = rating;
	}

	public string MissionId { get; private set; }

	public int Rating { get; set; }

	protected override void DoStart()
	{
		Hashtable body = new Hashtable();
		body["mission_id"] = MissionId;
		body["rating"] = Rating;
		SendRequest("/missions/rating", body);
	}

	protected override OnlineClient.Result HandleResponse(Hashtable data)
	{
		SaveGameManager.SetMissionRatingSubmitted(MissionId, Rating);
		return OnlineClient.Result.OK;
	}
}
