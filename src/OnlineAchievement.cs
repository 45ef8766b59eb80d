/*
 * Base for one achievement that watches game state and reports progress or unlocking to its owning
 * account. Load and Unload start and stop the watching through DoLoad and DoUnload, and subclasses
 * raise the Changed and Unlocked delegates through HandleChanged and HandleUnlocked.
 */
using UnityEngine;

public abstract class OnlineAchievement : MonoBehaviour
{
    public System.Action<OnlineAchievement, int, int> Changed;
    public System.Action<OnlineAchievement> Unlocked;

    /// <summary>
    /// Stops repeated Load or Unload calls from subscribing or unsubscribing twice.
    /// </summary>
    private bool m_isLoaded;

    public string Id
    {
        get;
        set;
    }

    public OnlineAccount Account
    {
        get;
        set;
    }

    public void Load()
    {
        if (!m_isLoaded)
        {
            m_isLoaded = true;
            DoLoad();
        }
    }

    public void Unload()
    {
        if (m_isLoaded)
        {
            m_isLoaded = false;
            DoUnload();
        }
    }

    public abstract void DoLoad();
    public abstract void DoUnload();

    protected void HandleChanged(int value, int total)
    {
        // The delegate receives the achievement itself, the current value and the target total.
        Changed(this, value, total);
    }

    protected void HandleUnlocked()
    {
        Unlocked(this);
    }
}
