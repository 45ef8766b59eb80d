using UnityEngine;

/// <summary>
/// Collision handler that allows for the player to jump on a surface from above, and go through the surface when hitting from below.
/// </summary>
public class PassableCollisionHandler : CollisionHandler
{
    [Tooltip("Whether this is a rail and can only be collided by a subset of actors")]
    public bool isRail;
    [Tooltip("Max angle from the collision normal to the world up vector to collide. Anything less than 90 will make collisions from below pass through")]
    public float maxNormalAngle = 180f;
    [Tooltip("Max speed of the actor along the normal of the collision to collide")]
    public float maxNormalSpeed = 1000f;
    [Tooltip("Min speed that the actor needs to be moving along the tangent to collide")]
    public float minTangentSpeed = 0;
    [Tooltip("Optional effect to spawn when an actor passes through")]
    public GameObject passEffect;
    [Tooltip("Orient pass effect to normal, otherwise match direction of actor velocity")]
    public bool rotatePassEffectToNormal = true;
    [Tooltip("Whether the player passes through if it would otherwise be a hard landing (eg. while facing upside-down)")]
    public bool passOnHardLanding = true;

    /// <summary>
    /// Use a trigger collider.
    /// </summary>
    protected override bool CreateTriggerOnAwake { get { return true; } }

    /// <summary>
    /// Test whether we should actually collide or pass through.
    /// </summary>
    public override bool CollisionTest (Actor actor, Actor.ContactInfo contactInfo)
    {
        // collide if below max normal speed
        if (contactInfo.normalSpeed > maxNormalSpeed)
            return false;

        // check for rail
        if (isRail && !actor.basePhysics.collideWithRails)
            return false;

        // collide if angle from normal to world up is less than max
        if (maxNormalAngle < 180f)
        {
            // Angle of the normal from world up, offset by this object's z rotation, wrapped to
            // the range -180 to 180 and then made positive.
            float angle = Mathf.Abs (GeometryUtils.NormaliseAngle180 (Mathf.Atan2 (contactInfo.normal.x, contactInfo.normal.y) * Mathf.Rad2Deg + transform.eulerAngles.z));
            // With a max below 90, contacts whose normal points downward (hits from below) pass
            // through.
            if (angle > maxNormalAngle)
            {
                return false;
            }
        }

        // collide if above min tangent speed
        if (minTangentSpeed > 0f)
        {
            // Speed along the surface, regardless of sign, taken from the relative velocity.
            float tangentSpeed = Mathf.Abs(Vector3.Dot(GeometryUtils.RotateRight(contactInfo.normal), contactInfo.relativeVelocity));
            if (tangentSpeed < minTangentSpeed)
            {
                return false;
            }
        }

        // check that player doesn't want to pass through
        Player player = actor.GetComponent<Player>();
        // The player gets the final say, for example a hard landing with passOnHardLanding.
        if (player && player.ShouldPass (this, contactInfo))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Called when the actor should pass through the surface.
    /// </summary>
    public override void CollisionIgnore (Actor actor, Actor.ContactInfo contactInfo)
    {
        // The base handling runs before the effect spawns.
        base.CollisionIgnore (actor, contactInfo);
        // spawn pass effect
        if (passEffect)
        {
            // When not oriented to the normal, the effect points along the relative velocity; a
            // zero velocity gives no defined direction.
            Quaternion rotation = (rotatePassEffectToNormal ? GeometryUtils.QuaternionFromUp (contactInfo.normal) : GeometryUtils.QuaternionFromUp (contactInfo.relativeVelocity));
            Pool.Spawn (passEffect, contactInfo.position, rotation);
        }
    }
}
