using System.Collections;

/// <summary>
/// One request to the game server, queued and run by OnlineManager. A subclass sends its request
/// in DoStart and reads the answer in HandleResponse; a failed result goes to
/// OnlineManager.HandleRequestError before Finished is raised.
/// </summary>
public abstract class OnlineTask
{
	public System.Action<OnlineTask> Finished;
	public System.Action<OnlineTask> Restarted;

	protected OnlineTask()
	{
		Status = OnlineTaskStatus.Waiting;
		LastResult = OnlineClient.Result.InProgress;
	}

	//-------------------------------------------------------------------------
	// Properties
	//-------------------------------------------------------------------------
	public OnlineTaskStatus Status { get; private set; }

	public OnlineClient.Result LastResult { get; private set; }

	public object ResultObj { get; protected set; }

	// Lower values run first
	public virtual int Priority { get { return 10; } }

	//-------------------------------------------------------------------------
	// Public methods
	//-------------------------------------------------------------------------
	public void Start()
	{
		Status = OnlineTaskStatus.Running;
		LastResult = OnlineClient.Result.InProgress;
		DoStart();
	}

	/// <summary>
	/// Puts the task back to Waiting so it can be queued and run again.
	/// </summary>
	public void Restart()
	{
		Status = OnlineTaskStatus.Waiting;
		LastResult = OnlineClient.Result.InProgress;
		if (Restarted != null)
		{
			Restarted(this);
		}
	}

	public void Abort(OnlineClient.Result result)
	{
		if (Status != OnlineTaskStatus.Finished)
		{
			Finish(result);
		}
	}

	//-------------------------------------------------------------------------
	// Subclass methods
	//-------------------------------------------------------------------------
	protected abstract void DoStart();

	/// <summary>
	/// Reads a successful answer; the result returned finishes the task, except InProgress,
	/// which keeps it running until Complete is called.
	/// </summary>
	protected virtual OnlineClient.Result HandleResponse(Hashtable data)
	{
		return OnlineClient.Result.OK;
	}

	/// <summary>
	/// Sees a failed result first, with the server's answer when there was one (else null); as
	/// with HandleResponse, InProgress keeps the task running.
	/// </summary>
	protected virtual OnlineClient.Result HandleError(OnlineClient.Result result, Hashtable data)
	{
		return result;
	}

	/// <summary>
	/// A null body sends a GET.
	/// </summary>
	protected void SendRequest(string path, Hashtable body, bool useCache = false)
	{
		OnlineClient.Instance.SendRequest(path, body, useCache, OnResponse);
	}

	protected void Complete(OnlineClient.Result result)
	{
		if (Status != OnlineTaskStatus.Running)
		{
			return;
		}
		LastResult = result;
		if (result != OnlineClient.Result.OK)
		{
			// May abort this task, e.g. when logged out
			OnlineManager.Instance.HandleRequestError(this);
		}
		if (Status == OnlineTaskStatus.Running)
		{
			Finish(result);
		}
	}

	//-------------------------------------------------------------------------
	// Private methods
	//-------------------------------------------------------------------------
	private void OnResponse(OnlineClient.Result result, Hashtable data)
	{
		// Aborted while the request was out
		if (Status != OnlineTaskStatus.Running)
		{
			return;
		}
		try
		{
			result = (result == OnlineClient.Result.OK) ? HandleResponse(data) : HandleError(result, data);
		}
		catch (System.Exception)
		{
			result = OnlineClient.Result.GameCodeException;
		}
		if (result != OnlineClient.Result.InProgress)
		{
			Complete(result);
		}
	}

	private void Finish(OnlineClient.Result result)
	{
		Status = OnlineTaskStatus.Finished;
		LastResult = result;
		if (Finished != null)
		{
			Finished(this);
		}
	}
}
