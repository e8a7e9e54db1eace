/*
 * Recycles a smoke particle system. After startDelay runs out, each time the system stops it waits
 * a random delay. It then rolls a sorting layer, duration, size and speed, moves to the right of
 * the camera view and plays again.
 */
using System.Collections.Generic;
using UnityEngine;

public class MovingSmoke : MonoBehaviour
{
    public float minDur, maxDur;
    public float minSize, maxSize;
    public float minSpeed, maxSpeed;
    public float minDelay, maxDelay;
    public float startDelay;

    List<string> sortingLayers;

    ParticleSystem ps;
    ParticleSystemRenderer psr;
    GameObject cam;

    float width, height;
    float delay;

    void Start()
    {
        ps = GetComponent<ParticleSystem>();
        psr = GetComponent<ParticleSystemRenderer>();
        sortingLayers = new List<string>{"Back Prop 2", "Back Prop 1", "Front Prop 1", "Front Prop 2"};
        cam = GameObject.FindGameObjectWithTag("MainCamera");

        var mainCam = Camera.main;
        height = 2f * mainCam.orthographicSize;
        width = height * mainCam.aspect;

        delay = 0f;
    }

    // Update is called once per frame
    void Update()
    {
        if (startDelay > 0) {
            startDelay -= Time.deltaTime;
        }
        else if (ps.isStopped) {
            // Delay counts down only while the system is stopped; because it starts at 0, the
            // first play after startDelay happens at once.
            if (delay > 0) delay -= Time.deltaTime;
            else {
                delay = Random.Range(minDelay, maxDelay);

                // The integer Random.Range excludes its maximum, so any of the four layers can be
                // picked, putting the smoke in front of or behind props.
                psr.sortingLayerName = sortingLayers[Random.Range(0, sortingLayers.Count)];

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
    }

    /// <summary>
    /// Places the smoke one to one and a half view widths right of the camera centre, half to a
    /// full width beyond the right edge, at any height within the view.
    /// </summary>
    public void ChangePosition() {
        Vector3 curPos = this.cam.transform.position;
        float xRand = Random.Range(width * 0.5f, width);
        float yRand = Random.Range(-height / 2, height / 2);

        transform.position = new Vector3(xRand + (width/2 + curPos.x), yRand + curPos.y, 0f);
    }
}
