/*
 * Controls one of four boss batteries, chosen by batteryIndex 0 to 3. Each index maps to its own
 * animator bool and damage trigger; other indices change nothing on the animator. Battery 0
 * enables itself in Start, and the others wait for Enable. While enabled, Update eases a shader
 * health value on the bar toward the boss's health ratio. Destroy clears the enabled state, which
 * freezes the bar, and plays a timed explosion.
 */
using System.Collections;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using UnityEngine;

public class UnderseaBossBatteryController : MonoBehaviour
{
    [SerializeField] private int batteryIndex;
    [SerializeField] private Health bossHealth;
    [SerializeField] private Animator bossAnimator;
    [SerializeField] private SpriteRenderer _healthBar;
    [SerializeField] private MMFeedbacks damageFeedbacks;
    [SerializeField] private MMFeedbacks destroySequenceFeedbacks;
    [SerializeField] private MMFeedbacks explosionFeedbacks;

    static readonly int AnimatorBattery1 = Animator.StringToHash("Battery1");
    static readonly int AnimatorBattery2 = Animator.StringToHash("Battery2");
    static readonly int AnimatorBattery3 = Animator.StringToHash("Battery3");
    static readonly int AnimatorBattery4 = Animator.StringToHash("Battery4");
    static readonly int AnimatorBattery1Damage = Animator.StringToHash("Battery1Damage");
    static readonly int AnimatorBattery2Damage = Animator.StringToHash("Battery2Damage");
    static readonly int AnimatorBattery3Damage = Animator.StringToHash("Battery3Damage");
    static readonly int AnimatorBattery4Damage = Animator.StringToHash("Battery4Damage");
    static readonly int ShaderHealth = Shader.PropertyToID("_Health");

    /// <summary>
    /// Per-renderer property block, so the bar's shader value changes without creating a material
    /// instance.
    /// </summary>
    private MaterialPropertyBlock _propertyBlock;
    /// <summary>
    /// Starts at 1, so the bar begins full and eases down toward the boss's ratio.
    /// </summary>
    private float _currentHealth = 1f;
    private bool _enabled;

    /// <summary>
    /// Setting this only flips the flag and does not touch the animator, unlike Enable.
    /// </summary>
    public bool Enabled
    {
        get => _enabled;
        set => _enabled = value;
    }

    public float CurrentHealth => _currentHealth;

    private void Start()
    {
        _propertyBlock = new MaterialPropertyBlock();

        if (batteryIndex == 0)
        {
            Enable();
        }
    }

    private void Update()
    {
        if (!_enabled)
        {
            return;
        }
        
        // Moves 15 percent of the remaining gap each frame. From 1 toward a boss ratio of 0.5, it
        // gives 0.925, then about 0.861. The step is per frame, so the speed depends on frame
        // rate.
        _currentHealth = Mathf.Lerp(_currentHealth, (float)bossHealth.CurrentHealth / bossHealth.InitialHealth, 0.15f);
        // Reading the block first keeps any other properties already set on the renderer.
        _healthBar.GetPropertyBlock(_propertyBlock);
        _propertyBlock.SetFloat(ShaderHealth, _currentHealth);
        _healthBar.SetPropertyBlock(_propertyBlock);
    }

    public void Enable()
    {
        // Calling this again does nothing, so the animator bool is set only once.
        if (_enabled)
        {
            return;
        }

        _enabled = true;

        switch (batteryIndex)
        {
            case 0:
                bossAnimator.SetBool(AnimatorBattery1, true);
                break;
            
            case 1:
                bossAnimator.SetBool(AnimatorBattery2, true);
                break;
            
            case 2:
                bossAnimator.SetBool(AnimatorBattery3, true);
                break;
            
            case 3:
                bossAnimator.SetBool(AnimatorBattery4, true);
                break;
        }
    }

    /// <summary>
    /// Has no effect on a battery that has not been enabled or has been destroyed.
    /// </summary>
    public void Damage()
    {
        if (!_enabled)
        {
            return;
        }

        switch (batteryIndex)
        {
            case 0:
                bossAnimator.SetTrigger(AnimatorBattery1Damage);
                break;
            
            case 1:
                bossAnimator.SetTrigger(AnimatorBattery2Damage);
                break;
            
            case 2:
                bossAnimator.SetTrigger(AnimatorBattery3Damage);
                break;
            
            case 3:
                bossAnimator.SetTrigger(AnimatorBattery4Damage);
                break;
        }
        
        damageFeedbacks?.PlayFeedbacks();
    }

    public void Destroy()
    {
        // This guard checks the component's own enabled flag, not _enabled.
        if (!enabled)
        {
            return;
        }

        // Clearing the flag stops Update from refreshing the bar and blocks further Damage calls.
        _enabled = false;

        switch (batteryIndex)
        {
            case 0:
                bossAnimator.SetBool(AnimatorBattery1, false);
                break;
            
            case 1:
                bossAnimator.SetBool(AnimatorBattery2, false);
                break;
            
            case 2:
                bossAnimator.SetBool(AnimatorBattery3, false);
                break;
            
            case 3:
                bossAnimator.SetBool(AnimatorBattery4, false);
                break;
        }
        
        StartCoroutine(Explosion());
    }

    /// <summary>
    /// The sequence feedbacks play 1.4 seconds before the explosion feedbacks.
    /// </summary>
    private IEnumerator Explosion()
    {
        destroySequenceFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(1.4f);
        explosionFeedbacks?.PlayFeedbacks();
    }
}
