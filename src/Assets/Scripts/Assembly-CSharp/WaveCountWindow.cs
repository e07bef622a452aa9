/*
 * Shows the current and total wave numbers in the WAVE_COUNT text, starting at 0. Raids with more
 * than two waves also post a voice event named by the two-digit wave, so wave 3 gives _03.
 */
using UnityEngine;

public class WaveCountWindow : MonoBehaviour
{
    public UILabel WaveCountLabel;

    private void Start()
    {
        UpdateCurrentWave(0);
    }

    public void UpdateCurrentWave(int currentWave)
    {
        WaveCountLabel.text = StringTables.Ui.GetValue("WAVE_COUNT", currentWave, GameManager.DefenseRaid.waves.Count);
        if (GameManager.DefenseRaid.waves.Count > 2)
        {
            AudioController.PostEvent($"PLAY_VO_HORNY_WAVE_{currentWave:00}");
        }
    }
}
