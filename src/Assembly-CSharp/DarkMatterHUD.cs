/*
 * Displays progress toward the next level as a percentage, along with the ability point count.
 * Update compares GameManager's current and required dark matter each frame. When the percentage
 * rises, it holds for 1.5 s after the slider appears, then grows the shown value at growSpeed
 * percent per second. LevelUp waits briefly, then runs a two-second animator pulse and plays the
 * feedbacks once per raised lvlUp flag.
 */
using System.Collections;
using System.Globalization;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using TMPro;
using UnityEngine;

public class DarkMatterHUD : MonoBehaviour
{
    [SerializeField]
    private float growSpeed;
    [SerializeField]
    private TMP_Text darkMatterPercentText;
    [SerializeField]
    private TMP_Text abilityPointsText;
    [SerializeField]
    private Transform darkMatterTarget;
    [SerializeField]
    private UISlider slider;
    [SerializeField]
    private Animator levelUpAnimator;
    
    [Header("Feedbacks")]
    
    [SerializeField]
    private MMFeedbacks lvlUpFeedbacks;

    private float _currentPercent;
    private float _showSliderTime;
    private bool _showSlider;
    private string _localizedMaxDarkMatter;
    private static readonly int SkillUp = Animator.StringToHash("SkillUp");

    private void Start()
    {
        _localizedMaxDarkMatter = Fungus.Localization.GetLocalizedString("DarkMatter.MaxDarkMatter");
        // For example, 30 of 120 required gives 25, shown as "25.00%" with invariant culture so
        // the decimal mark is always a dot.
        _currentPercent = GameManager.Instance.currentDarkMatter / (float)GameManager.Instance.requiredDarkMatter * 100f;
        // From level 20 the localized max text replaces the percentage, with an empty string if
        // that lookup returned null.
        darkMatterPercentText.text = GameManager.Instance.currentPlayerLevel >= 20 ? _localizedMaxDarkMatter ?? "" : _currentPercent.ToString("0.00", CultureInfo.InvariantCulture) + "%";
        abilityPointsText.text = $"{GameManager.Instance.currentAbilityPoints}";
    }

    private void Update()
    {
            var percent = GameManager.Instance.currentDarkMatter / (float)GameManager.Instance.requiredDarkMatter * 100f;
            
            // A drop, such as the reset after a level-up, restarts the shown value at zero without
            // updating the text, so the next rise grows from 0.
            if(Mathf.Approximately(percent, 0) || percent < _currentPercent)
            {
                _currentPercent = 0f;
            }
            
            else if(percent > _currentPercent)
            {
                // The first rising frame only records the time and shows the slider. Growth starts
                // once 1.5 s have passed.
                if(Time.time - _showSliderTime < 1.5f || !_showSlider)
                {
                    if(!_showSlider)
                    {
                        _showSliderTime = Time.time;
                        _showSlider = true;
                        // The slider stays up long enough to cover the growth plus five seconds.
                        // For example, 40 at a growSpeed of 20 gives 7 s.
                        slider.Show(percent / growSpeed + 5f);
                    }
                }
                
                else
                {
                    _currentPercent = Mathf.MoveTowards(_currentPercent, percent, growSpeed * Time.deltaTime);
                    slider.Show(percent / growSpeed + 5f);
                }
                
                darkMatterPercentText.text = GameManager.Instance.currentPlayerLevel >= 20 ? _localizedMaxDarkMatter ?? "" : $"{_currentPercent:0.00}%";
            }
            
            else
            {
                // Once the shown value reaches the target, the flag resets so the next rise waits
                // 1.5 s again.
                _showSlider = false;
            }
            
            abilityPointsText.text = $"{GameManager.Instance.currentAbilityPoints}";
    }

    public void ShowHud(float hideDelay = 5f)
    {
        slider.Show(hideDelay);
    }
    
    public void LevelUp(float animationDelay = 0.2f)
    {
        StartCoroutine(LevelUpCoroutine(animationDelay));
    }

    private IEnumerator LevelUpCoroutine(float animationDelay)
    {
        
        yield return new WaitForSeconds(animationDelay);

        // Started by name, AnimLvlUp runs on its own and does not delay the feedback check below.
        StartCoroutine("AnimLvlUp");

        if (GameManager.Instance.lvlUp)
        {
            lvlUpFeedbacks?.PlayFeedbacks();
            // Clearing the flag makes the feedbacks play once per level-up even if LevelUp is
            // called again.
            GameManager.Instance.lvlUp = false;
        }
    }
    
    private IEnumerator AnimLvlUp()
    {
        levelUpAnimator.gameObject.SetActive(true);
        levelUpAnimator.SetTrigger(SkillUp);
        yield return new WaitForSeconds(2f);
        levelUpAnimator.gameObject.SetActive(false);
    }
    
}
