/*
 * Base component for characters tied to an Army: Initialize stores the army, and CheckMovement
 * predicts whether the next step would hit a collider by sweeping a sphere along the current
 * velocity.
 */
using UnityEngine;

public abstract class AbstractCharacterController : MonoBehaviour
{
    public Army myArmy;

    private float deltaTime;
    private Vector3 position;
    private Vector3 velocity;
    private float radius;

    public virtual void Initialize(Army army, Collider collider) {
        myArmy = army;
    }

    public virtual void UpdateFunction()
    {

    }

    public virtual bool CheckMovement()
    {
        // The sphere's centre sits one radius above position so its bottom rests on that point,
        // and the sweep covers one step of travel: velocity (0,0,4) with deltaTime 0.5 casts 2
        // units along +z and returns true on any hit.
        if(Physics.SphereCast(position+Vector3.up*radius, radius, velocity.normalized, out RaycastHit hit, velocity.magnitude * deltaTime))
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    private CapsuleCollider CapsuleParse(object o)
    {
        if (o is null)
        {
            return null;
        }
        try
        {
            return (CapsuleCollider)o;
        }
        catch
        {
            return null;
        }
    }

    private BoxCollider BoxParse(object o)
    {
        if (o is null)
        {
            return null;
        }
        try
        {
            return (BoxCollider)o;
        }
        catch
        {
            return null;
        }
    }

    private SphereCollider SphereParse(object o)
    {
        if (o is null)
        {
            return null;
        }
        try
        {
            return (SphereCollider)o;
        }
        catch
        {
            return null;
        }
    }
}
