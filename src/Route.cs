using UnityEngine;

public class Route : MonoBehaviour {
    public Transform[] controlPoints;

    private Vector2 gizmosPosition;

    private void OnDrawGizmos() {
        // Fewer than four control points throws an index error on every gizmo draw.
        for (float t = 0; t <= 1; t += 0.05f) {
            gizmosPosition = (Mathf.Pow(1f - t, 3f) * controlPoints[0].position +
                            3f * Mathf.Pow(1f - t, 2f) * t * controlPoints[1].position +
                            3f * (1f - t) * Mathf.Pow(t, 2f) * controlPoints[2].position +
                            Mathf.Pow(t, 3f) * controlPoints[3].position);

            Gizmos.DrawSphere(gizmosPosition, 0.25f);
        }

        Gizmos.DrawLine(new Vector2(controlPoints[0].position.x, controlPoints[0].position.y), new Vector2(controlPoints[1].position.x, controlPoints[1].position.y));
        Gizmos.DrawLine(new Vector2(controlPoints[2].position.x, controlPoints[2].position.y), new Vector2(controlPoints[3].position.x, controlPoints[3].position.y));
    }
}
