/*
 * Wraps a UI Slider as a health bar that can be moved or mirrored horizontally.
 */
using UnityEngine;
using UnityEngine.UI;

public class HPBar : MonoBehaviour
{
    public Transform hpbar;
    public Slider slider;
    public Vector3 initLocal;
    public void SetHealth(float health) {
        slider.value = health;
    }

    /// <summary>
    /// Also sets the value, so the bar starts full.
    /// </summary>
    public void SetMaxHealth(float health) {
        slider.maxValue = health;
        slider.value = health;
    }

    public void SetPosition(Vector3 pos) {
        hpbar.position = pos;
    }

    public void SetLocalScale(Vector3 vec) {
        // Only the sign of vec.x matters here.
        if (vec.x > 0) {
            transform.localScale = new Vector3(initLocal.x, initLocal.y, initLocal.z);
        }
        else {
            transform.localScale = new Vector3(-initLocal.x, initLocal.y, initLocal.z);
        }
    }
}
