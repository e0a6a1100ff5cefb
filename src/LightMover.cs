/*
 * Moves this object's world position along WindDirction every frame, with no limit.
 */
using UnityEngine;

public class LightMover : MonoBehaviour
{
    public Vector3 WindDirction = new Vector3(10,10,10);
    void Start()
    {

    }

    void Update()
    {
        transform.position += WindDirction * Time.deltaTime;
    }
}
