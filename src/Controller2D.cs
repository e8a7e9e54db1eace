/*
 * Moves a box collider by a given displacement, casting rays ahead of it so it stops at colliders
 * on collisionMask instead of passing into them. It also records whether the last move ended on
 * the ground. Each move is resolved horizontally first, then vertically from the already shifted
 * box.
 */
using UnityEngine;

public class Controller2D : MonoBehaviour
{
    public LayerMask collisionMask;
    public LayerMask enemyMask;
    const int rayCount = 4;
    /// <summary>
    /// Rays start this far inside the box, so a box already touching a surface still sees it.
    /// </summary>
    const float skinWidth = 0.015f;

    public CollisionInfo collisions;
    private BoxCollider2D bc;

    public struct CollisionInfo
    {
        public bool isGrounded;
    }

    void Start()
    {
        bc = GetComponent<BoxCollider2D>();
        // Settles onto the ground, so a body placed on it starts grounded.
        Move(new Vector3(0, -skinWidth, 0));
    }

    // Moves by this frame's displacement, stopped by colliders on collisionMask.
    public void Move(Vector3 deltaMovement)
    {
        // Reset on each call, so isGrounded reflects only the latest move.
        collisions = new CollisionInfo();
        Bounds b = bc.bounds;
        Vector2 min = new Vector2(b.min.x + skinWidth, b.min.y + skinWidth);
        Vector2 max = new Vector2(b.max.x - skinWidth, b.max.y - skinWidth);

        if (deltaMovement.x != 0) {
            float dir = Mathf.Sign(deltaMovement.x);
            Vector2 edge = new Vector2(dir > 0 ? max.x : min.x, min.y);
            deltaMovement.x = dir * Cast(edge, new Vector2(dir, 0), new Vector2(0, max.y - min.y), Mathf.Abs(deltaMovement.x));
        }
        if (deltaMovement.y != 0) {
            float dir = Mathf.Sign(deltaMovement.y);
            // The vertical rays start where the horizontal step has already taken the box.
            Vector2 edge = new Vector2(min.x + deltaMovement.x, dir > 0 ? max.y : min.y);
            float dist = Cast(edge, new Vector2(0, dir), new Vector2(max.x - min.x, 0), Mathf.Abs(deltaMovement.y));
            // Example from Start: the bottom sits at -0.5 on ground whose top is -0.5, moving by
            // -0.015; the ray from -0.485 hits after 0.015, so dist is 0, which is less than
            // 0.015, and the box is grounded.
            collisions.isGrounded = dir < 0 && dist < Mathf.Abs(deltaMovement.y);
            deltaMovement.y = dir * dist;
        }
        transform.position += deltaMovement;
    }

    // Casts rayCount rays from start along span, a little inside the box; returns how far it may go.
    float Cast(Vector2 start, Vector2 direction, Vector2 span, float distance)
    {
        for (int i = 0; i < rayCount; i++) {
            // With four rays, i / 3 places them at 0, 1/3, 2/3 and all of span along the edge.
            RaycastHit2D hit = Physics2D.Raycast(start + span * (i / (rayCount - 1f)), direction, distance + skinWidth, collisionMask);
            // Each hit shortens distance, and later rays are cast only that far, so the nearest
            // hit of all the rays wins.
            if (hit) distance = Mathf.Max(hit.distance - skinWidth, 0);
        }
        return distance;
    }

    public bool CollidingWithEnemy()
    {
        return Physics2D.OverlapBox(bc.bounds.center, bc.bounds.size, 0, enemyMask) != null;
    }
}
