/*
 * Eases this object toward the player's position plus offset after each frame's movement, and
 * holds it still while the player is dead. On respawn it briefly raises the lerp factor so the
 * camera catches up at once, then a delayed call restores the default.
 */
using UnityEngine;

public class CameraFollow : MonoBehaviour
{
    public Transform player;
    public Vector3 offset;
    public float smoothSpeed = .15f;
    bool playerDead;
    public float playerVelocity;
    Rigidbody2D playerRB;

    private void OnEnable()
    {
        Player.OnPlayerRespawn += ResetCameraToPlayer;
        EventManager.StartListening("PlayerDead", SetPlayerDead);
        playerRB = player.GetComponent<Rigidbody2D>();
    }
    private void OnDisable()
    {
        Player.OnPlayerRespawn -= ResetCameraToPlayer;
        EventManager.StopListening("PlayerDead", SetPlayerDead);
    }

    private void Update()
    {
        playerVelocity = (playerRB.velocity.x + playerRB.velocity.y) / 2;
    }

    void LateUpdate()
    {
        if (!playerDead)
        {
            Vector3 cameraPosition = player.position + offset;
            // The lerp factor is smoothSpeed divided by the absolute speed clamped to 4..100; at
            // the default .15 and a speed of 10, the camera covers 1.5% of the gap per frame.
            Vector3 smoothedPosition = Vector3.Lerp(transform.position, cameraPosition, smoothSpeed / Mathf.Clamp(Mathf.Abs(playerVelocity), 4, 100));
            transform.position = smoothedPosition;
        }
    }

    void ResetCameraToPlayer(object sender)
    {
        smoothSpeed = 5f;
        playerDead = false;
        Invoke("ResetSmoothSpeed", .1f);
    }
    void ResetSmoothSpeed()
    {
        smoothSpeed = .15f;
    }

    void SetPlayerDead()
    {
        playerDead = true;
    }
}
