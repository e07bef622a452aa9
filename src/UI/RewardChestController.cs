/*
 * Animates the reward chest. The caller runs PlaySpawn and PlayOpen as coroutines: one scales the
 * chest up from zero, the other swings the lid to -110 degrees on X. Each is eased by SmoothStep
 * and snapped to its final pose after its loop. PlayShake stops and restarts the private Shake
 * coroutine by name, so a new tap cuts an old shake short.
 */
using System.Collections;
using UnityEngine;

// The reward chest model: spawn (grows in), shake on each tap, and open (lid swings up).
public class RewardChestController : MonoBehaviour
{
    public Transform Lid;
    public float SpawnDuration = 0.5f;
    public float OpenDuration = 0.75f;
    public float ShakeDuration = 0.3f;
    public float ShakeAngle = 8f;

    public IEnumerator PlaySpawn()
    {
        for (float t = 0f; t < SpawnDuration; t += Time.deltaTime)
        {
            transform.localScale = Vector3.one * Mathf.SmoothStep(0f, 1f, t / SpawnDuration);
            yield return null;
        }
        transform.localScale = Vector3.one;
    }

    public IEnumerator PlayOpen()
    {
        for (float t = 0f; t < OpenDuration; t += Time.deltaTime)
        {
            Lid.localRotation = Quaternion.Euler(-110f * Mathf.SmoothStep(0f, 1f, t / OpenDuration), 0f, 0f);
            yield return null;
        }
        Lid.localRotation = Quaternion.Euler(-110f, 0f, 0f);
    }

    public void PlayShake()
    {
        StopCoroutine("Shake");
        StartCoroutine("Shake");
    }

    private IEnumerator Shake()
    {
        for (float t = 0f; t < ShakeDuration; t += Time.deltaTime)
        {
            // This gives two full sine swings that fade linearly to zero. At t = ShakeDuration / 8
            // the angle is ShakeAngle * 7/8, which is 7 degrees with the defaults.
            float angle = ShakeAngle * Mathf.Sin(t / ShakeDuration * Mathf.PI * 4f) * (1f - t / ShakeDuration);
            transform.localRotation = Quaternion.Euler(0f, 0f, angle);
            yield return null;
        }
        transform.localRotation = Quaternion.identity;
    }
}
