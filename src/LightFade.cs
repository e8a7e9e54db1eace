using UnityEngine;

public class LightFade : MonoBehaviour
{
    public bool randomFadePower;
    public float fadePower;
    public float initAlpha;

    Color color;
    // Start is called before the first frame update
    void Start()
    {
        color = GetComponent<SpriteRenderer>().color;
        initAlpha = color.a;
        if (randomFadePower) fadePower = Random.Range(0.5f, 1.5f);
    }

    // Update is called once per frame
    void Update()
    {
        Color col = color;
        col.a = (Mathf.Sin(Time.time * fadePower) + 1) * (initAlpha / 2);

        GetComponent<SpriteRenderer>().color = col;
    }
}
