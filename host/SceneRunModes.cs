// The other run modes' data: a location whose mission is a challenge attack, the distance event (an event
// mission and a location too), and the credits' entries. Their run challenges give no stars.
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
	public static partial class Scenes
	{
		private static void BuildRunModes(MissionManager missions)
		{
			// Needs creditsMission already set to a Mission_Credits, as BuildData does just before
			// calling this. A null value fails at credits.entries, and any other type fails at the
			// cast.
			Mission_ChallengeAttack canyon = NewMission<Mission_ChallengeAttack>("mission_canyon", "Location_Canyon", 0);
			canyon.challenges.Add(NewRunChallenge("canyon_distance_100", Challenge.Requirement.Distance, 100, 30f));
			canyon.challenges.Add(NewRunChallenge("canyon_tricks_3", Challenge.Requirement.Tricks, 3, 15f));

			Mission_DistanceChallenge distance = NewMission<Mission_DistanceChallenge>("event_distance", "Location_Mountain", 0);
			distance.failChallenges = new Challenge[] { NewRunChallenge("event_distance_time_30", Challenge.Requirement.Time, 30, 0f) };

			// Canyon and the event join the main missions, and with them the list the map reads,
			// using their own names as map nodes. They get no sled mount, second-chance booster or
			// medals.
			foreach (Mission mission in new Mission[] { canyon, distance })
			{
				mission.mapCameraNode = mission.name;
				missions.mainMissions.Add(mission);
			}
			missions.eventMissions = new List<Mission> { distance };

			Mission_Credits credits = (Mission_Credits)missions.creditsMission;
			GameObject entry = new GameObject("credit_entry");
			entry.transform.SetParent(s_data.transform, false);
			// All three entries share the one credit_entry object, at offsets 0, 60 and 60.
			credits.entries = new Mission_Credits.Entry[]
			{
				new Mission_Credits.Entry { prefab = entry, offset = 0 },
				new Mission_Credits.Entry { prefab = entry, offset = 60 },
				new Mission_Credits.Entry { prefab = entry, offset = 60 },
			};
		}

		private static Challenge NewRunChallenge(string name, Challenge.Requirement requirement, int target, float activeDuration)
		{
			Challenge challenge = NewChallenge(name, requirement, target);
			// Zero stars for every run challenge. activeDuration is 30 and 15 for canyon's two
			// challenges and 0 for the event's.
			challenge.rewardStars = 0;
			challenge.multiplayerRequirements.activeDuration = activeDuration;
			return challenge;
		}
	}
}
