using System;
using UnityEngine;

// The dungeon camera: looks down at LookAt from Height, zooms, shifts its screen focus, rotates
// and shakes; moves are timed and finish through the given callbacks.
public class CameraController : MonoSingleton<CameraController>
{
    public float MinCameraHeight = 6f;
    public float MaxCameraHeight = 30f;

    private Vector3 m_lookAt;
    private float m_height = 15f;
    private Vector2 m_screenFocus = new Vector2(0.5f, 0.5f);
    private float m_rotationY;
    private Action m_onMoveDone;
    private float m_moveRemaining;
    private CameraShakeData m_shake;
    private float m_shakeRemaining;

    public Vector3 LookAt { get { return m_lookAt; } set { m_lookAt = value; } }
    /// <summary>
    /// The height is always kept within the min and max.
    /// </summary>
    public float Height { get { return m_height; } set { m_height = Mathf.Clamp(value, MinCameraHeight, MaxCameraHeight); } }
    public Vector2 ScreenFocus { get { return m_screenFocus; } }

    // Moves to look at center from height at rate units a second; returns the seconds it takes.
    public float CenterAndZoom(Vector3 center, float height, float rate, Action onDone)
    {
        // Distance sums ground travel and height change. For example, 3 units across plus 15 to 21
        // in height gives 9; at rate 3 that takes 3 seconds.
        float distance = Vector3.Distance(center, m_lookAt) + Mathf.Abs(height - m_height);
        // A rate of zero or less finishes at once, and onDone runs before this returns.
        float seconds = rate > 0f ? distance / rate : 0f;
        // The camera jumps now because Update places it from these values every frame; the seconds
        // only delay onDone.
        m_lookAt = center;
        Height = height;
        StartMove(seconds, onDone);
        return seconds;
    }

    public void ShiftScreenFocus(Vector2 focus, float duration)
    {
        m_screenFocus = focus;
    }

    public void RotateCameraY(float angle, float smoothTime, Action onDone)
    {
        m_rotationY = angle;
        // Rotation is applied at once; smoothTime only delays onDone.
        transform.rotation = Quaternion.Euler(0f, angle, 0f);
        StartMove(smoothTime, onDone);
    }

    public void StartShakeEffect(CameraShakeData shake, Vector3 position)
    {
        if (shake == null)
            return;
        float distance = Vector3.Distance(position, m_lookAt);
        // Shakes beyond the falloff distance from the look-at point are dropped. A falloff of 0 or
        // less means any distance.
        if (shake.falloff_distance > 0f && distance > shake.falloff_distance)
            return;
        m_shake = shake;
        // The countdown covers delay plus duration. The offset starts once less than duration is
        // left.
        m_shakeRemaining = shake.duration + shake.delay;
    }

    private void StartMove(float seconds, Action onDone)
    {
        // A new move drops an earlier, unfinished onDone without calling it.
        m_onMoveDone = onDone;
        m_moveRemaining = seconds;
        if (seconds <= 0f)
            FinishMove();
    }

    private void FinishMove()
    {
        Action done = m_onMoveDone;
        // Cleared before the call so the callback can start another move.
        m_onMoveDone = null;
        if (done != null)
            done();
    }

    // The shake's offset this frame (once its delay is over): its magnitudes swinging at its frequency, fading out
    // over its duration.
    private Vector3 ShakeOffset()
    {
        float elapsed = m_shake.duration - m_shakeRemaining;
        // Amplitude fades linearly from full to zero as the remaining time runs out.
        float swing = Mathf.Sin(elapsed * m_shake.frequency * 2f * Mathf.PI) * m_shakeRemaining / m_shake.duration;
        Vector3 direction = m_shake.random_direction ? new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f)) : Vector3.one;
        return Vector3.Scale(new Vector3(m_shake.x_magnitude, m_shake.y_magnitude, m_shake.z_magnitude), direction) * swing;
    }

    private void Update()
    {
        // Reset each frame so shake offsets never accumulate.
        transform.position = m_lookAt + new Vector3(0f, m_height, 0f);
        if (m_shakeRemaining > 0f && (m_shakeRemaining -= Time.deltaTime) <= 0f)
            m_shake = null;
        if (m_shake != null && m_shakeRemaining < m_shake.duration)
            transform.position += ShakeOffset();
        if (m_onMoveDone != null && (m_moveRemaining -= Time.deltaTime) <= 0f)
            FinishMove();
    }
}
