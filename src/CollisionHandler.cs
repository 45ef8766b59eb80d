using UnityEngine;

/// <summary>
/// Decides how actors meet this object's collider: an actor asks CollisionTest on each contact,
/// and calls CollisionIgnore when it passes through instead.
/// </summary>
public class CollisionHandler : MonoBehaviour
{
	/// <summary>
	/// Whether the collider is made a trigger on Awake, so it never blocks by itself.
	/// </summary>
	protected virtual bool CreateTriggerOnAwake
	{
		get { return false; }
	}

	public virtual bool CollisionTest(Actor actor, Actor.ContactInfo contactInfo)
	{
		return true;
	}

	public virtual void CollisionIgnore(Actor actor, Actor.ContactInfo contactInfo)
	{
	}

	//--- MonoBehaviour ---
	protected virtual void Awake()
	{
		if (CreateTriggerOnAwake)
		{
			Collider2D trigger = GetComponent<Collider2D>();
			if (trigger)
			{
				trigger.isTrigger = true;
			}
		}
	}
}
