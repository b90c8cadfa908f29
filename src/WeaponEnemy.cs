/*
 * Turret that, each unpaused frame, finds the nearest Target of the chosen side within
 * attackRadius, turns its gun toward it at a capped angular speed, keeps its pivot's yaw matched
 * to the gun, and fires a projectile once the cooldown has passed and the muzzle points close
 * enough at the target.
 */
using System.Collections.Generic;
using UnityEngine;

public class WeaponEnemy : MonoBehaviour
{
    [Header("Stats")]
    [SerializeField] private float damage;
    [SerializeField] private float cooldown;
    [SerializeField] private float spread;
    [SerializeField] private float speed;
    [SerializeField] private float lifetime;
    [SerializeField] private float attackRadius;
    [SerializeField] private float angularSpeed;
    [SerializeField] private float maxAngleX;
    [SerializeField] private TargetLayer targetLayer;

    [Header("Composition")]
    [SerializeField] private Projectile projectile;
    [SerializeField] private Transform pivot;
    [SerializeField] private Transform gun;
    [SerializeField] private Transform muzzle;
    [SerializeField] private LayerMask targetLayerMask;
    [SerializeField] private LayerMask projectileLayerMask;

    private UnityEngine.VFX.VisualEffect muzzleFlashVFX;

    private float lastShotTime;

    private void Awake()
    {
        muzzleFlashVFX = muzzle.GetComponent<UnityEngine.VFX.VisualEffect>();
    }

    private void Update()
    {
        if (Time.timeScale == 0)
        {
            return;
        }

        // Cheap overlap test first so the list and the OverlapSphere call are skipped when nothing
        // is in range.
        if (!Physics.CheckSphere(transform.position, attackRadius, targetLayerMask))
        {
            return;
        }

        List<Transform> targets = new();

        foreach (var collider in Physics.OverlapSphere(transform.position, attackRadius, targetLayerMask))
        {
            if (collider.TryGetComponent(out Target target) && target.TargetLayer == targetLayer)
            {
                targets.Add(target.transform);
            }
        }

        if (targets.Count <= 0)
        {
            return;
        }

        Transform nearest = targets[0];
        foreach (var candidate in targets)
        {
            if ((candidate.position - transform.position).magnitude < (nearest.position - transform.position).magnitude)
            {
                nearest = candidate;
            }
        }

        Vector3 offset = -muzzle.localPosition;
        // Aims at the target moved by the muzzle's negated local position, a local offset added in
        // world space, turning at most angularSpeed degrees this frame.
        gun.rotation = Quaternion.RotateTowards(gun.rotation, Quaternion.LookRotation(offset + nearest.position - gun.position, transform.up), angularSpeed * Time.deltaTime);
        gun.localRotation = Quaternion.Euler(gun.localRotation.eulerAngles.x, gun.localRotation.eulerAngles.y, 0);

        pivot.localRotation = Quaternion.Euler(0, gun.localRotation.eulerAngles.y, 0);

        // Euler x, between 0 and 360, grows as the gun tips down; values from maxAngleX to 50 are
        // clamped, e.g. with maxAngleX 20 a 35 becomes 20, while 340, tipped up, is left alone.
        if (gun.localRotation.eulerAngles.x > maxAngleX && gun.localRotation.eulerAngles.x < 50)
        {
            gun.localRotation = Quaternion.Euler(maxAngleX, gun.localRotation.eulerAngles.y, gun.localRotation.eulerAngles.z);
        }


        // Fires only when the muzzle is within 10 degrees of the target, so the turret does not
        // shoot while still turning.
        if (lastShotTime < Time.time - cooldown && Vector3.Angle(muzzle.forward, nearest.position - muzzle.position) < 10)
        {
            lastShotTime = Time.time;
            Fire();
        }
    }

    private void Fire()
    {
        Projectile.Launch(projectile, muzzle.position, muzzle.forward, speed, spread, lifetime, projectileLayerMask, damage);
        muzzleFlashVFX.Play();
    }
}
