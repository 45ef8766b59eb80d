/*
 * Sets the object's world x and y to the main camera's position times parallaxScale, and keeps its
 * own z.
 */
using UnityEngine;

public class Parallax : MonoBehaviour
{

    public float parallaxScale = 0.5f;

    void Update()
    {
        var newPosition = Camera.main.transform.position * parallaxScale;
        newPosition.z = transform.position.z;
        transform.position = newPosition;
    }
}
