/*
 * Points the player's gun at Player.LookPoint each unpaused frame and, while the left mouse button
 * is held, fires shots at that point no faster than the cooldown allows.
 */
using UnityEngine;

public class WeaponPlayer : MonoBehaviour
{
    [Header("Stats")]
    [SerializeField] private float damage;
    [SerializeField] private float cooldown;
    [SerializeField] private float spread;
    [SerializeField] private float speed;
    [SerializeField] private float lifetime;

    [Header("Composition")]
    [SerializeField] private Projectile projectile;
    [SerializeField] private Transform pivot;
    [SerializeField] private Transform gun;
    [SerializeField] private Transform muzzle;
    [SerializeField] private LayerMask projectileLayerMask;

    private Player player;
    private UnityEngine.VFX.VisualEffect muzzleFlashVFX;

    private float lastShotTime;

    private void Awake()
    {
        player = GetComponentInParent<Player>();
        muzzleFlashVFX = muzzle.GetComponent<UnityEngine.VFX.VisualEffect>();
    }

    private void Update()
    {
        if (player == null)
        {
            return;
        }

        if (Time.timeScale == 0)
        {
            return;
        }

        Vector3 offset = -muzzle.localPosition;
        // LookPoint is written in Player.Update, so it may be from this frame or the previous one
        // depending on script order.
        gun.LookAt(player.LookPoint + offset, transform.up);

        pivot.localEulerAngles = new Vector3(0, gun.localEulerAngles.y, 0);

        if (Input.GetKey(KeyCode.Mouse0) && lastShotTime < Time.time - cooldown)
        {
            lastShotTime = Time.time;
            Fire();
        }
    }

    private void Fire()
    {
        // Direction runs from the muzzle to LookPoint, not along the gun, so shots meet the point
        // under the cursor.
        Projectile.Launch(projectile, muzzle.position, player.LookPoint - muzzle.position, speed, spread, lifetime, projectileLayerMask, damage);
        muzzleFlashVFX.Play();
    }
}
