/*
 * Keeps a static Instance pointing at the last enabled node; disabling clears it only when it
 * still refers to this object.
 */
using UnityEngine;

public class BackpackNode : MonoBehaviour
{

    private static BackpackNode s_instance = null;

    public static BackpackNode Instance
    {
        get 
        {
            return s_instance;
        }
    }

    protected virtual void OnEnable()
    {
        s_instance = this;
    }

    protected virtual void OnDisable()
    {
        if (s_instance == this)
        {
            s_instance = null;
        }
    }
}
