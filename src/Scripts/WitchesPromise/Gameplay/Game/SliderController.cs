/*
 * Binds a UI slider to one sound category, chosen by the music, sfx or ambient flag. The flags are
 * checked in that order, so only the first true one counts. Start loads a saved global volume for
 * that category when its key exists. Update pushes the slider value into the SoundManager every
 * frame and shows it rounded to two decimals.
 */
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SliderController : MonoBehaviour
{
    #region fields

    private Slider slider;
    private SoundManager soundManager;

    public TextMeshPro sliderText;

    public bool music;
    public bool sfx;
    public bool ambient;

    #endregion fields

    #region unityMethods
    // Start is called before the first frame update
    void Start()
    {
        soundManager = GameManager.Instance.GetComponent<SoundManager>();
        slider = GetComponent<Slider>();

        if (music)
        {
            // With no saved key the slider keeps the value it already has.
            if (ESAsync.KeyExistsGlobal("musicVolume"))
            {
                slider.value = ESAsync.LoadGlobal<float>("musicVolume", 0f);
            }
        }
        else if (sfx)
        {
            if (ESAsync.KeyExistsGlobal("sfxVolume"))
            {
                slider.value = ESAsync.LoadGlobal<float>("sfxVolume", 0f);
            }
        }
        else if (ambient)
        {
            if (ESAsync.KeyExistsGlobal("ambientVolume"))
            {
                slider.value = ESAsync.LoadGlobal<float>("ambientVolume", 0f);
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (music)
        {
            soundManager.MusicVolume = slider.value;
        }
        else if (sfx)
        {
            soundManager.SfxVolume = slider.value;
        }
        else if (ambient)
        {
            soundManager.AmbientVolume = slider.value;
        }

        // 0.456 becomes 45.6, rounds to 46, and is shown as 0.46.
        sliderText.text = (Mathf.Round(slider.value * 100) / 100).ToString();

    }
    #endregion unityMethods
}
