/*
 * Moves a fired shot by hand in LateUpdate: each frame it raycasts along the distance it is about
 * to cover, and on a hit snaps to the contact point, hands the hit and damage to the subclass, and
 * dies; otherwise it advances. Launch creates and configures each instance, and expired or spent
 * shots hide their visuals and linger one second for the hit effect.
 */
using UnityEngine;

public abstract class Projectile : MonoBehaviour
{
    [Header("Composition")]
    [SerializeField] private MeshRenderer meshRenderer;
    [SerializeField] private TrailRenderer trailRenderer;
    [SerializeField] private UnityEngine.VFX.VisualEffect trailVFX;
    [SerializeField] private UnityEngine.VFX.VisualEffect hitVFX;

    private Vector3 velocity;

    private float lifetime;
    private LayerMask layerMask;

    private float damage;

    private bool isDead;
    private float awakeTime;

    protected abstract void OnCollision(RaycastHit hit, float damage);

    private void Awake()
    {
        awakeTime = Time.time;
    }

    private void LateUpdate()
    {
        if (isDead)
        {
            return;
        }

        if (awakeTime < Time.time - lifetime)
        {
            OnDeath();
            return;
        }

        // Ray length equals this frame's travel, so fast shots cannot pass through thin colliders
        // between frames.
        if (Physics.Raycast(transform.position, velocity, out var hit, (velocity * Time.deltaTime).magnitude, layerMask))
        {
            transform.position = hit.point;

            OnCollision(hit, damage);
            OnDeath();
            return;
        }

        transform.position += velocity * Time.deltaTime;
    }

    private void OnDeath()
    {
        Destroy(meshRenderer);
        Destroy(trailRenderer);
        Destroy(trailVFX);

        Destroy(gameObject, 1.0f);
        hitVFX.Play();

        isDead = true;
    }

    public static void Launch(Projectile prototype, Vector3 position, Vector3 direction, float speed, float spread, float lifetime, LayerMask layerMask, float damage)
    {
        var instance = Instantiate(prototype.gameObject, position, Quaternion.LookRotation(direction)).GetComponent<Projectile>();
        // Adds a random tilt in pitch and yaw of up to spread degrees either way, then builds
        // velocity from the tilted forward.
        instance.transform.localEulerAngles += new Vector3(Random.Range(-1.0f, 1.0f), Random.Range(-1.0f, 1.0f), 0).normalized * Random.Range(-spread, spread);
        instance.velocity = instance.transform.forward * speed;

        instance.lifetime = lifetime;
        instance.layerMask = layerMask;

        instance.damage = damage;
    }
}
