/*
 * Tags a collider with the side WeaponEnemy filters its targets by.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class Target : MonoBehaviour
{
    [SerializeField] private TargetLayer targetLayer;
    public TargetLayer TargetLayer => targetLayer;
}

public enum TargetLayer
{
    Default,
    Player,
    Enemy
}
