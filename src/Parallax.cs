/*
 * Moves a background sprite by a fraction of the camera's x motion and shifts it by one sprite
 * width when the camera passes, for endless scrolling.
 */
using UnityEngine;

public class Parallax : MonoBehaviour
{
    private float width;

    private float startPos;

    private GameObject cam;
    public float parallaxEffect;

    void Start()
    {
        cam = GameObject.FindGameObjectWithTag("MainCamera");
        startPos = transform.position.x;
        width = GetComponent<SpriteRenderer>().bounds.size.x;
    }

    // Update is called once per frame
    void Update()
    {
        float dist = (cam.transform.position.x * (1 - parallaxEffect));
        // A parallaxEffect of 1 moves with the camera and looks fixed; 0 stays still in the world.
        float pos = (cam.transform.position.x * parallaxEffect);

        transform.position = new Vector3(startPos + pos, transform.position.y, transform.position.z);

        // With width 20, effect 0.5 and startPos 0, a camera x of 42 gives dist 21, which exceeds
        // 20, so startPos becomes 20.
        if (dist > startPos + width) startPos += width;
        else if (dist < startPos - width) startPos -= width;
    }
}
