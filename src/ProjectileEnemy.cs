/*
 * Applies an enemy shot's damage to the Player the hit belongs to: to the shield while it stands,
 * else to the hull.
 */
using UnityEngine;

public class ProjectileEnemy : Projectile
{
    protected override void OnCollision(RaycastHit hit, float damage)
    {
        try
        {
            Player player = hit.rigidbody.gameObject.GetComponentInParent<Player>();

            if (player.IsShieldDestroyed)
            {
                player.HullPoints -= damage;
            }
            else
            {
                // The shield absorbs the full hit; overflow does not reach the hull.
                player.ShieldPoints -= damage;
            }
        }
        catch (System.NullReferenceException)
        {
            // Not a player
        }
    }
}
