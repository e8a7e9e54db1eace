using UnityEngine;

public class CameraController : MonoBehaviour
{
    private Transform player;
    private float shakeTime;
    private float shakeMagnitude;

    void Start()
    {
        player = GameObject.FindGameObjectWithTag("Player").transform;
    }

    // Follows the player in x and y, offset at random while a shake lasts.
    void LateUpdate()
    {
        Vector3 pos = new Vector3(player.position.x, player.position.y, transform.position.z);
        if (shakeTime > 0) {
            shakeTime -= Time.unscaledDeltaTime;
            pos += new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f)) * shakeMagnitude;
        }
        transform.position = pos;
    }

    // Unscaled time, since a hit slows time at the same moment.
    public void shake(float duration, float magnitude)
    {
        shakeTime = duration;
        shakeMagnitude = magnitude;
    }
}
