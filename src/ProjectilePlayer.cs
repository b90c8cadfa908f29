/*
 * Applies a player shot's damage to the hit's Enemy, shield first; a hit without a Rigidbody or
 * Enemy throws and is caught, dealing nothing.
 */
using UnityEngine;

public class ProjectilePlayer : Projectile
{
    protected override void OnCollision(RaycastHit hit, float damage)
    {
        try
        {
            Enemy enemy = hit.rigidbody.gameObject.GetComponentInParent<Enemy>();

            if (enemy.IsShieldDestroyed)
            {
                enemy.HullPoints -= damage;
            }
            else
            {
                enemy.ShieldPoints -= damage;
            }
        }
        catch (System.NullReferenceException)
        {
            // Not an enemy
        }
    }
}
