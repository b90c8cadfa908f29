/*
 * Runs the player's HUD and pause menu: Escape toggles a pause that freezes Time.timeScale, swaps
 * windows and shows the cursor, and each frame the crosshair follows the mouse and the hull and
 * shield bars are resized from the Player above this object. Awake calls Resume so play starts
 * unpaused with the cursor hidden.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIManager : MonoBehaviour
{
    [Header("Main Window")]
    [SerializeField] private Image mainWindow;
    [SerializeField] private Image hullMeterBackground;
    [SerializeField] private Image hullMeterFill;
    [SerializeField] private Image shieldMeterBackground;
    [SerializeField] private Image shieldMeterFill;
    [SerializeField] private Image crosshair;

    [Header("Pause Window")]
    [SerializeField] private Image pauseWindow;

    private Player player;
    private bool isPaused;

    private void Awake()
    {
        player = GetComponentInParent<Player>();
        Resume();
    }

    private void Update()
    {
        // Without a Player parent there is nothing to display, and Escape is ignored too.
        if (player == null)
        {
            return;
        }

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (isPaused)
            {
                Resume();
            }
            else
            {
                Pause();
            }
        }

        crosshair.rectTransform.anchoredPosition = Input.mousePosition;

        var hullMeterFillRect = hullMeterFill.rectTransform;
        // Fill width is the background width times the points fraction; e.g. width 200 with 30 of
        // 120 hull gives 50.
        hullMeterFillRect.sizeDelta = new(hullMeterBackground.rectTransform.rect.width * (player.HullPoints / player.MaxHullPoints), hullMeterFillRect.sizeDelta.y);

        var shieldMeterFillRect = shieldMeterFill.rectTransform;
        shieldMeterFillRect.sizeDelta = new(shieldMeterBackground.rectTransform.rect.width * (player.ShieldPoints / player.MaxShieldPoints), shieldMeterFillRect.sizeDelta.y);
    }

    private void Pause()
    {
        isPaused = true;
        Time.timeScale = 0;

        mainWindow.gameObject.SetActive(false);
        pauseWindow.gameObject.SetActive(true);

        Cursor.visible = true;
    }

    private void Resume()
    {
        isPaused = false;
        Time.timeScale = 1;

        mainWindow.gameObject.SetActive(true);
        pauseWindow.gameObject.SetActive(false);

        Cursor.visible = false;
    }
}
