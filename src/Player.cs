/*
 * Drives the player ship: each unpaused frame it reads keyboard and mouse, steers a Rigidbody by
 * blending its linear and angular velocity toward targets built in the ship's local axes, updates
 * the world point under the cursor, and shows forward thrusters while moving ahead. Hull and
 * shield points are changed from outside through clamped setters; Update hides or shows the shield
 * as its points cross zero, and reloads the scene when the hull is empty. GetInput must run before
 * the Control methods, which only read the vectors it fills.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

[RequireComponent(typeof(Rigidbody))]
public class Player : MonoBehaviour
{
    [Header("Stats")]
    [SerializeField] private float maxHullPoints;
    [SerializeField] private float maxShieldPoints;

    [Header("Movement")]
    [SerializeField] private Vector3 maxVelocity;
    [SerializeField] private Vector3 minVelocity;
    [SerializeField] private float boostVelocity;
    [SerializeField] private float velocityLerpK;

    [Header("Orientation")]
    [SerializeField] private float maxAngularVelocity;
    [SerializeField] private float angularVelocityLerpK;

    [Header("Composition")]
    [SerializeField] private GameObject shield;
    [SerializeField] private UnityEngine.VFX.VisualEffect shieldVFX;
    [SerializeField] private LayerMask lookLayerMask;
    [SerializeField] private Thruster[] thrustersForward;


    private Rigidbody rb;
    private Camera cam;

    private bool isHullDestroyed;
    private bool isShieldDestroyed;

    private Vector3 inputPosition;
    private Vector3 inputRotation;


    private float _hullPoints;
    public float HullPoints
    {
        get => _hullPoints;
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

    public float MaxHullPoints => maxHullPoints;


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

    public float MaxShieldPoints => maxShieldPoints;
    public bool IsShieldDestroyed => isShieldDestroyed;
    public Vector3 LookPoint { get; private set; }


    private void Awake()
    {
        HullPoints = maxHullPoints;
        ShieldPoints = maxShieldPoints;

        rb = GetComponent<Rigidbody>();
        cam = GetComponentInChildren<Camera>();
    }

    private void Update()
    {
        // UIManager sets Time.timeScale to 0 while the pause window is open, so the ship ignores
        // input and state changes then.
        if (Time.timeScale <= 0)
        {
            return;
        }

        if (isHullDestroyed)
        {
            return;
        }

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
            shieldVFX.Play();
        }
        else if (ShieldPoints > 0 && isShieldDestroyed)
        {
            isShieldDestroyed = false;

            shield.SetActive(true);
            shieldVFX.Play();
        }


        if (Input.GetKeyDown(KeyCode.R))
        {
            HullPoints = maxHullPoints;
        }

        if (Input.GetKeyDown(KeyCode.T))
        {
            ShieldPoints = maxShieldPoints;
        }

        GetInput();
        ControlLookPoint();
        ControlPosition();
        ControlRotation();
        ControlThrusters();
    }

    private void GetInput()
    {
        int strafe = Convert.ToInt32(Input.GetKey(KeyCode.E)) - Convert.ToInt32(Input.GetKey(KeyCode.Q));
        int lift = Convert.ToInt32(Input.GetKey(KeyCode.Space)) - Convert.ToInt32(Input.GetKey(KeyCode.LeftControl));
        int thrust = Convert.ToInt32(Input.GetKey(KeyCode.W)) - Convert.ToInt32(Input.GetKey(KeyCode.S));
        // Shift doubles only forward thrust, so z reaches 2, which ControlPosition reads as boost;
        // backward stays -1.
        thrust *= Input.GetKey(KeyCode.LeftShift) && thrust > 0 ? 2 : 1;
        inputPosition = new(strafe, lift, thrust);

        // Offset of the cursor from screen centre, measured in thirds of the screen height; e.g.
        // height 1000 and cursor y 665 gives 165 / 330 = 0.5.
        float yRatio = (Input.mousePosition.y - ((float)Screen.height) / 2) / (Screen.height * 0.33f);
        // Sign-preserving |r|^1.5 curve for a soft centre: 0.5 becomes about 0.354, and the screen
        // top, 1.515, gives 1.865, clamped to 1. Negated so a cursor above centre gives a negative
        // pitch.
        float pitch = -Mathf.Clamp(Mathf.Sqrt(Mathf.Abs(yRatio)) * yRatio, -1, 1);

        float xRatio = (Input.mousePosition.x - ((float)Screen.width) / 2) / (Screen.width * 0.33f);
        float yaw = Mathf.Clamp(Mathf.Sqrt(Mathf.Abs(xRatio)) * xRatio, -1, 1);

        float roll = Convert.ToInt32(Input.GetKey(KeyCode.A)) - Convert.ToInt32(Input.GetKey(KeyCode.D));
        inputRotation = new(pitch, yaw, roll);
    }

    private void ControlLookPoint()
    {
        Ray ray = cam.ScreenPointToRay(Input.mousePosition);

        // Ray capped at 1000 units; on a miss the look point is placed at that distance along the
        // ray so weapons still have a point to aim at.
        if (Physics.Raycast(ray, out RaycastHit hit, 1000, lookLayerMask))
        {
            LookPoint = hit.point;
        }
        else
        {
            LookPoint = ray.GetPoint(1000);
        }
    }

    private void ControlPosition()
    {
        Vector3 input = Vector3.zero;

        if (inputPosition.x < 0)
        {
            // minVelocity components are used as stored, so their sign sets the direction for Q,
            // LeftControl and S.
            input.x = minVelocity.x;
        }
        else if (inputPosition.x > 0)
        {
            input.x = maxVelocity.x;
        }

        if (inputPosition.y < 0)
        {
            input.y = minVelocity.y;
        }
        else if (inputPosition.y > 0)
        {
            input.y = maxVelocity.y;
        }

        if (inputPosition.z < 0)
        {
            input.z = minVelocity.z;
        }
        else if (inputPosition.z > 0)
        {
            if (inputPosition.z > 1)
            {
                input.z = boostVelocity;
            }
            else
            {
                input.z = maxVelocity.z;
            }
        }

        Vector3 velocity = input.x * transform.right + input.y * transform.up + input.z * transform.forward;
        // Lerp moves a fraction velocityLerpK * deltaTime of the gap per frame, e.g. K 2 at 0.016
        // s closes 3.2%; Lerp clamps that fraction to 1.
        rb.velocity = Vector3.Lerp(rb.velocity, velocity, velocityLerpK * Time.deltaTime);
    }

    private void ControlRotation()
    {
        Vector3 input = inputRotation * maxAngularVelocity;
        // Pitch turns about the right axis, yaw about up and roll about forward, all scaled by
        // maxAngularVelocity before the same smoothing as position.
        Vector3 angularVelocity = input.x * transform.right + input.y * transform.up + input.z * transform.forward;
        rb.angularVelocity = Vector3.Lerp(rb.angularVelocity, angularVelocity, angularVelocityLerpK * Time.deltaTime);
    }

    private void ControlThrusters()
    {
        if (inputPosition.z > 0)
        {
            foreach (var thruster in thrustersForward)
            {
                thruster.Enable();
            }
        }
        else
        {
            foreach (var thruster in thrustersForward)
            {
                thruster.Disable();
            }
        }
    }

    private void OnDeath()
    {
        // Reloads the active scene, which resets the whole level.
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }
}
