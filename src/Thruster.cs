/*
 * Pulses an object's z scale as a sine wave around its starting value, shown or hidden by Player
 * through Enable and Disable.
 */
using UnityEngine;

public class Thruster : MonoBehaviour
{
    [SerializeField] private float amplitude = 0.05f;
    [SerializeField] private float frequency = 6;
    [SerializeField] private float offset = 1;

    private float initialScale = 1.0f;

    private void Awake()
    {
        initialScale = transform.localScale.z;
    }

    private void Update()
    {
        // E.g. amplitude 0.05 and frequency 6 swing z by ±0.05 six times a second.
        transform.localScale = new(transform.localScale.x, transform.localScale.y, initialScale + amplitude * Mathf.Sin(frequency * 2 * Mathf.PI * Time.time + offset));
    }

    public void Enable()
    {
        gameObject.SetActive(true);
    }

    public void Disable()
    {
        gameObject.SetActive(false);
    }
}
