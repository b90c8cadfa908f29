/*
 * Tracks an enemy's hull and shield points and reacts to them each frame. A shield brought to zero
 * is hidden with an effect and restored to full after shieldCooldown seconds. A hull brought to
 * zero strips the enemy's children, plays an explosion and removes it a second later. Damage
 * arrives from outside through the HullPoints and ShieldPoints setters, which clamp at zero, so
 * Update only has to compare against zero.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class Enemy : MonoBehaviour
{
    [Header("Stats")]
    [SerializeField] private float maxHullPoints;
    [SerializeField] private float maxShieldPoints;
    [SerializeField] private float shieldCooldown;

    [Header("Composition")]
    [SerializeField] private GameObject shield;
    [SerializeField] private UnityEngine.VFX.VisualEffect shieldVFX;
    [SerializeField] private UnityEngine.VFX.VisualEffect explosionVFX;

    private bool isHullDestroyed;
    private bool isShieldDestroyed;
    private float shieldDestroyTime;

    private float _hullPoints;
    public float HullPoints
    {
        get => _hullPoints;
        // Values at or below zero store 0, so points never go negative and a large hit simply
        // empties the pool.
        set
        {
            if (value > 0)
            {
                _hullPoints = value;
            }
            else
            {
                _hullPoints = 0;
            }
        }
    }

    private float _shieldPoints;
    public float ShieldPoints
    {
        get => _shieldPoints;
        set
        {
            if (value > 0)
            {
                _shieldPoints = value;
            }
            else
            {
                _shieldPoints = 0;
            }
        }
    }

    public bool IsShieldDestroyed => isShieldDestroyed;

    private void Awake()
    {
        HullPoints = maxHullPoints;
        ShieldPoints = maxShieldPoints;
    }

    private void Update()
    {
        if (isHullDestroyed)
        {
            return;
        }

        // Checked before the shield, so a dead enemy neither breaks nor regenerates its shield;
        // the flag set after OnDeath stops it from running again.
        if (HullPoints <= 0)
        {
            OnDeath();
            isHullDestroyed = true;
            return;
        }

        if (ShieldPoints <= 0 && !isShieldDestroyed)
        {
            isShieldDestroyed = true;

            shield.SetActive(false);
            // Timestamp for the regeneration test below; e.g. with shieldCooldown 5 and a break at
            // time 10, the shield returns on the first frame after time 15.
            shieldDestroyTime = Time.time;
            shieldVFX.Play();
        }

        if (IsShieldDestroyed && shieldDestroyTime < Time.time - shieldCooldown)
        {
            isShieldDestroyed = false;

            shield.SetActive(true);
            ShieldPoints = maxShieldPoints;
            shieldVFX.Play();
        }
    }

    private void OnDeath()
    {
        // Destroy is deferred to the end of the frame, so removing children inside this index loop
        // does not shift the indices being walked.
        for (int i = 0; i < transform.childCount; i++)
        {
            if (transform.GetChild(i).gameObject != this.gameObject && transform.GetChild(i).gameObject != explosionVFX.gameObject)
            {
                Destroy(transform.GetChild(i).gameObject);
            }
        }

        explosionVFX.Play();
        Destroy(this.gameObject, 1.0f);
    }
}
