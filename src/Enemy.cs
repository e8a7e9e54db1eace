/*
 * Holds an enemy's health and keeps its separate HP bar above it, filled to its hp; once hp
 * reaches zero or below, TakeDamage destroys both the bar and the enemy.
 */
using UnityEngine;

public class Enemy : MonoBehaviour
{
    public float hp;
    public HPBar hpBar;
    public Vector3 hpBarOffset = new Vector3(0, 1, 0);

    void Start()
    {
        hpBar.SetMaxHealth(hp);
    }

    void Update()
    {
        hpBar.SetPosition(transform.position + hpBarOffset);
        hpBar.SetLocalScale(transform.localScale);
    }

    public void TakeDamage(float damage)
    {
        hp -= damage;
        hpBar.SetHealth(hp);
        Debug.Log("Enemy Damage Taken: " + damage);
        if (hp <= 0) {
            Destroy(hpBar.gameObject);
            Destroy(gameObject);
        }
    }
}
