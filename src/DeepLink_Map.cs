/// <summary>
/// Opens the world map on a location, by mission id.
/// </summary>
public class DeepLink_Map : DeepLink
{
	private string m_missionId;

	public DeepLink_Map(string url, string missionId) : base(url)
	{
		m_missionId = missionId;
	}

	public override bool IsValid
	{
		// Only checks that an id was given; CanOpen also requires a main mission with that id.
		get { return !string.IsNullOrEmpty(m_missionId); }
	}

	public override bool CanOpen
	{
		get { return IsValid && FindMission() != null; }
	}

	public override void Open()
	{
		Mission mission = FindMission();
		// FindMission runs again here, so Open does nothing if no main mission matches by then.
		if (mission)
		{
			GUIScreen_HubMainMissions missions = GUIScreen.Get<GUIScreen_HubMainMissions>();
			GUIScreen.Get<GUIScreen_HubScreenTransition>().TransitionTo(missions, "map", false, false);
			// The mission is selected on the missions screen after the transition to it has been
			// started.
			missions.SelectMission(mission);
		}
	}

	private Mission FindMission()
	{
		return Singleton<MissionManager>.Instance.mainMissions.Find(m => m.MissionId == m_missionId);
	}
}
