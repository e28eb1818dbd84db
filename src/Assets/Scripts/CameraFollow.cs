/*
 * Each LateUpdate eases this object toward the target plus a 2D offset, keeping its own z; at
 * smoothSpeed 10 and 60 fps, about a sixth of the gap closes per frame.
 */
using UnityEngine;

public class CameraFollow : MonoBehaviour
{
    public float smoothSpeed = 10f;
    public Transform target;
    public Vector2 offset;
    void LateUpdate()
    {
        Vector3 pos = new Vector3(target.position.x + offset.x, target.position.y + offset.y, transform.position.z);
        Vector3 smoothPos = Vector3.Lerp(transform.position, pos, smoothSpeed * Time.deltaTime);
        transform.position = smoothPos;

    }
}
