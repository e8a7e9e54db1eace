/*
 * Whenever the particle light stops, it rolls a new duration, size and speed, moves to a random
 * spot inside the camera view and plays again. CheckOffscreen reports when the light is well past
 * the view horizontally.
 */
using UnityEngine;

public class MovingLight : MonoBehaviour
{
    public float minDur, maxDur;
    public float minSize, maxSize;
    public float minSpeed, maxSpeed;

    ParticleSystem ps;
    GameObject cam;

    float width, height;

    void Start()
    {
        ps = GetComponent<ParticleSystem>();
        cam = GameObject.FindGameObjectWithTag("MainCamera");
        
        var mainCam = Camera.main;
        // An orthographic view is twice orthographicSize tall; size 5 at 16:9 gives about 10 by
        // 17.8 units.
        height = 2f * mainCam.orthographicSize;
        width = height * mainCam.aspect;
    }

    // Update is called once per frame
    void Update()
    {
        if (ps.isStopped) {
            ParticleSystem.MainModule psmain = ps.main;

            float newDur = Random.Range(minDur, maxDur);
            psmain.duration = newDur;
            psmain.startLifetime = newDur;

            float newSize = Random.Range(minSize, maxSize);
            psmain.startSize = newSize;

            float newSpeed = Random.Range(minSpeed, maxSpeed);
            psmain.startSpeed = newSpeed;

            ChangePosition();

            ps.Play();
        }
    }

    public void ChangePosition() {
        Vector3 curPos = this.cam.transform.position;
        // These offsets keep the light within the central 80% of the view.
        float xRand = Random.Range(-width / 2, width / 2) * 0.8f;
        float yRand = Random.Range(-height / 2, height / 2) * 0.8f;

        transform.position = new Vector3(xRand + curPos.x, yRand + curPos.y, 0f);
    }

    public bool CheckOffscreen() {
        Vector3 lightPos = ps.transform.position;
        Vector3 camPos = cam.transform.position;
        // Returns true once the light is more than 0.75 view widths from the camera's x, a quarter
        // width beyond the edge.
        float offscreenRange = width * 0.75f;
        if (lightPos.x > camPos.x + offscreenRange || lightPos.x < camPos.x - offscreenRange) {
            return true;
        }
        return false;
    }
}
