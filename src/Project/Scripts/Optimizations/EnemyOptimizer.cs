/*
 * Pauses and resumes one enemy as a unit. Awake searches the parent and its children for the
 * animator, physics body, character, controller, AI brain and IController, and gathers the other
 * Behaviours and every Health under the parent. Start waits a tenth of a second, sizes this object
 * from the controller bounds and registers with EnemyOptimizerJobManager, which then calls TurnOn
 * or TurnOff as visibility changes; OnDestroy unregisters. TurnOff records which behaviours it
 * disabled so TurnOn re-enables just those, and neither method acts while any gathered Health
 * reports not alive.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;

public class EnemyOptimizer : MonoBehaviour
{
    /// <summary>
    /// Exclusive upper bound for the random _frameOffset picked in Awake.
    /// </summary>
    private const int FrameUpdate = 3;
    
    [SerializeField] 
    private float spriteSize = 1f;
    [SerializeField] 
    private Animator animator;
    [SerializeField]
    private Rigidbody2D rigidbody2D;
    [SerializeField]
    private Character character;
    [SerializeField]
    private CorgiController corgiController;
    [SerializeField]
    private AIBrain aiBrain;
    [SerializeField]
    private IController iController;
    
    /// <summary>
    /// Behaviours that TurnOff may disable; Animator is paused through playback instead, and Health
    /// and EnemyOptimizer components are left untouched.
    /// </summary>
    private readonly List<Behaviour> _allBehaviours = new List<Behaviour>();
    /// <summary>
    /// Holds only the behaviours TurnOff actually disabled, so TurnOn never enables one that was
    /// already off.
    /// </summary>
    private readonly List<Behaviour> _modifiedBehaviours = new List<Behaviour>();
    private readonly List<Health> _allHealths = new List<Health>();

    /// <summary>
    /// Starts true because the enemy begins active; it stops TurnOff or TurnOn from running twice
    /// in a row.
    /// </summary>
    private bool _on = true;
    private Transform _cachedTransform;
    private int _frameOffset;
    private RuntimeAnimatorController _animatorController;
    
    public float SpriteSize => spriteSize;
    public Transform CachedTransform => _cachedTransform;

    private void Awake()
    {
        _cachedTransform = transform;
                
        // Without a parent there is nothing to search, so references stay as serialized and both
        // lists stay empty.
        if (transform.parent == null)
            return;

        if (animator == null)
            animator = transform.parent.GetComponentInChildren<Animator>();

        // Fallback that searches this object and its ancestors when nothing was found under the
        // parent.
        if (animator == null)
            animator = GetComponentInParent<Animator>();
        
        if (rigidbody2D == null)
            rigidbody2D = transform.parent.GetComponentInChildren<Rigidbody2D>();
        
        if (character == null)
            character = transform.parent.GetComponentInChildren<Character>();
        
        if (corgiController == null)
            corgiController = transform.parent.GetComponentInChildren<CorgiController>();
        
        if (aiBrain == null)
            aiBrain = transform.parent.GetComponentInChildren<AIBrain>();

        if (iController == null)
            iController = transform.parent.GetComponentInChildren<IController>();

        _frameOffset = Random.Range(0, FrameUpdate);
        // The true argument includes inactive objects, so behaviours on currently inactive
        // children are collected too.
        _allBehaviours.AddRange(transform.parent
            .GetComponentsInChildren<Behaviour>(true)
            .Where(b => 
                !(b is Animator) && 
                !(b is EnemyOptimizer) && 
                !(b is Health)));        
        
        _allHealths.AddRange(transform.parent.GetComponentsInChildren<Health>(true));

        if (animator != null)
        {
            // CullCompletely stops the animator from updating while its renderers are off-screen.
            animator.cullingMode = AnimatorCullingMode.CullCompletely;
            _animatorController = animator.runtimeAnimatorController;
        }
    }

    private IEnumerator Start()
    {
        // The size is read and registration happens only after 0.1 s, so the first visibility
        // check comes after that delay.
        yield return new WaitForSeconds(.1f);
        if (corgiController != null)
        {
            // Divides the controller size by the current world scale, then triples it; e.g. Width
            // 2 with lossyScale.x 0.5 gives local x = 2 / 0.5 * 3 = 12, while z is fixed at 3.
            Vector3 v = new Vector3((corgiController.Width() / transform.lossyScale.x), 
                (corgiController.Height() / transform.lossyScale.y), 1f) * 3f;
            transform.localScale = v;
        }
        
        EnemyOptimizerJobManager.AddOptimizer(this);
    }

    private void OnDestroy()
    {
        EnemyOptimizerJobManager.RemoveOptimizer(this);
    }

    public void TurnOff()
    {
        // Skips when already off or when any Health is not alive, so a dead enemy is neither
        // frozen nor later resumed.
        if (!_on || _allHealths.Any(h => !h.IsAlive))
            return;
        
        _on = false;
        
        if (animator != null)
            animator.StartPlayback();

        if (rigidbody2D != null)
            rigidbody2D.simulated = false;
        
        if (character != null)
            character.enabled = false;

        if (corgiController != null)
            corgiController.enabled = false;

        if (aiBrain != null)
            aiBrain.BrainActive = false;

        if (iController != null)
        {
            iController.enabled = false;
            iController.OnOptimizerTurnOff();
        }

        if (character != null && character.CharacterModel != null)
            character.CharacterModel.SetActive(false);

        // Only behaviours that still exist and are enabled are turned off and remembered.
        foreach (var b in _allBehaviours
            .Where(b => b != null && b.enabled))
        {
            b.enabled = false;
            _modifiedBehaviours.Add(b);
        }
    }
    
    public void TurnOn()
    {
        if (_on || _allHealths.Any(h => !h.IsAlive))
            return;
        
        _on = true;
        
        if (animator != null)
            animator.StopPlayback();

        if (rigidbody2D != null)
            rigidbody2D.simulated = true;
        
        if (character != null)
            character.enabled = true;

        if (corgiController != null)
            corgiController.enabled = true;
        
        if (aiBrain != null)
            aiBrain.BrainActive = true;

        if (iController != null)
        {
            iController.enabled = true;
            iController.OnOptimizerTurnOn();
        }

        if (character != null && character.CharacterModel != null)
            character.CharacterModel.SetActive(true);

        // Restores exactly the set recorded by TurnOff, then clears it so the next cycle starts
        // empty.
        foreach (var b in _modifiedBehaviours)
            b.enabled = true;
        
        _modifiedBehaviours.Clear();
    }
}
