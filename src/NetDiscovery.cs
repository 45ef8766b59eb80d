/*
 * Keeps a single list of game servers found on the local network by running discovery back ends as
 * child GameObjects and merging what they report. Init creates the TNet back end and subscribes to
 * its ServerAdded and ServerRemoved events, which update ServerList and raise OnServerListChanged.
 * Shutdown unsubscribes and stops each back end, then waits in ShuttingDown. Each Update drives
 * the state machine until every back end reports IsShutdownComplete, then the back ends are
 * destroyed and the state returns to None. Init is only accepted again from None.
 */
using System.Collections.Generic;
using UnityEngine;

public class NetDiscovery : Singleton<NetDiscovery>
{
	/// <summary>
	/// Raised after every single add or remove, with no argument; listeners re-read ServerList.
	/// </summary>
	public NetManager.SimpleNotificationDelegate OnServerListChanged;

	/// <summary>
	/// Created in Awake and cleared on the next Init rather than on Shutdown, so old entries stay
	/// readable after shutdown.
	/// </summary>
	public List<NetDiscoveryServer> ServerList { get; private set; }

	private SimpleStateMachine<State> m_stateMachine = new SimpleStateMachine<State>();
	/// <summary>
	/// Back ends whose Init succeeded; a failed one is destroyed and never added here.
	/// </summary>
	private List<NetDiscoveryImpl> m_impl = new List<NetDiscoveryImpl>();

	private enum State
	{
		None,
		Running,
		ShuttingDown,
	}

	public NetDiscovery()
	{
	}

	/// <summary>
	/// From None this starts discovery and returns true; in Running it does nothing and returns
	/// true. In ShuttingDown it returns false, so callers must wait for the state to return to None
	/// before restarting. The state becomes Running even if the back end failed to start, leaving
	/// m_impl empty.
	/// </summary>
	public bool Init()
	{
		switch (m_stateMachine.State)
		{
			case State.None:

				ServerList.Clear();

				InitImplementation<NetDiscoveryImpl_TNet>();

				m_stateMachine.SetState(State.Running);

				return true;

			case State.Running:

				return true;

			default:

				return false;
		}
	}

	public void Shutdown()
	{
		switch (m_stateMachine.State)
		{
			case State.None:
			case State.ShuttingDown:

				break;

			default:

				// Unsubscribing before Shutdown keeps late reports from a stopping back end out of
				// ServerList.
				foreach (var impl in m_impl)
				{
					impl.ServerAdded -= OnServerAdded;
					impl.ServerRemoved -= OnServerRemoved;

					impl.Shutdown();
				}

				m_stateMachine.SetState(State.ShuttingDown);

				break;
		}
	}

	private void InitImplementation<T>() where T : NetDiscoveryImpl
	{
		// The component is added in the GameObject constructor, so GetComponent below always finds
		// it.
		GameObject implGO = new GameObject(typeof(T).Name, typeof(T));

		NetDiscoveryImpl impl = implGO.GetComponent<T>();

		if (!impl.Init())
		{
			// impl returned failure, just remove it
			// (this allows us to try other impls)
			Destroy(implGO);
		}
		else
		{
			m_impl.Add(impl);
			// Parenting the back end keeps it in the same hierarchy as this singleton.
			implGO.transform.parent = transform;

			impl.ServerAdded += OnServerAdded;
			impl.ServerRemoved += OnServerRemoved;
		}
	}

	private void OnServerAdded(NetDiscoveryServer server)
	{
		ServerList.Add(server);

		if (OnServerListChanged != null)
		{
			OnServerListChanged();
		}
	}

	private void OnServerRemoved(NetDiscoveryServer server)
	{
		ServerList.Remove(server);

		if (OnServerListChanged != null)
		{
			OnServerListChanged();
		}
	}

	private void OnStateEntered(State state)
	{
		switch (state)
		{
		}
	}

	/// <summary>
	/// Destroying only when leaving ShuttingDown means back ends live until they confirm shutdown.
	/// </summary>
	private void OnStateExited(State state, State nextState)
	{
		switch (state)
		{
			case State.ShuttingDown:

				// remove any impls just leaving
				foreach (var impl in m_impl)
				{
					Destroy(impl.gameObject);
				}

				m_impl.Clear();

				break;
		}
	}

	private void OnStateUpdated(State state, float stateRealTime, float stateGameTime)
	{
		switch (state)
		{
			case State.None:
				break;

			case State.ShuttingDown:

				// An empty list passes immediately, so a failed Init still lets shutdown finish on
				// the next update.
				if (m_impl.Count == 0 || m_impl.TrueForAll(d => d.IsShutdownComplete))
				{
					m_stateMachine.SetState(State.None);
				}

				break;
		}
	}

	private void Update()
	{
		m_stateMachine.UpdateState();
	}

	/// <summary>
	/// The state machine handlers must be attached before the first Update, because Update is what
	/// calls UpdateState.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();

		m_stateMachine.StateEntered += OnStateEntered;
		m_stateMachine.StateExited += OnStateExited;
		m_stateMachine.StateUpdated += OnStateUpdated;

		ServerList = new List<NetDiscoveryServer>();
	}
}
