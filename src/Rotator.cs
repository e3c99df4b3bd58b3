/*
 * Spins toRotate about its Z axis at Speed degrees per second, scaled by frame time.
 */
using UnityEngine;

public class Rotator : MonoBehaviour
{
    public float Speed = -150.0f;
    public Transform toRotate;
    
    void Update () {
        toRotate.transform.Rotate (new Vector3 (0f, 0f, Speed * Time.deltaTime));
    }

}
