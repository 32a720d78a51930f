/*
 * Inspector-assigned links to the parts of one enemy, exposed through read-only properties so
 * other scripts, such as EnemyController, can read them but not replace them.
 */
using MoreMountains.CorgiEngine;
using UnityEngine;

public class EnemyReferences : MonoBehaviour
{
    [Header("References")]
    [SerializeField]
    protected GameObject model;
    [SerializeField]
    protected Transform codeTransform;
    [SerializeField]
    protected Rigidbody2D rigidBody;
    [SerializeField]
    protected Collider2D enemyCollisionCollider;
    [SerializeField]
    protected Animator characterAnimator;
    [SerializeField]
    protected CorgiController corgiController;
    [SerializeField]
    protected Character character;
    [SerializeField]
    protected Health health;
    [SerializeField]
    protected CharacterHorizontalMovement characterHorizontalMovement;
    [SerializeField] 
    protected DamageOnTouch damageOnTouch;

    #region Properties

    public GameObject Model => model;
    public Transform CodeTransform => codeTransform;
    public Rigidbody2D RigidBody => rigidBody;
    public Collider2D EnemyCollisionCollider => enemyCollisionCollider;
    public Animator CharacterAnimator => characterAnimator;
    public CorgiController CorgiController => corgiController;
    public Character Character => character;
    public Health Health => health;
    public CharacterHorizontalMovement CharacterHorizontalMovement => characterHorizontalMovement;
    public DamageOnTouch DamageOnTouch => damageOnTouch;

    #endregion

    /// <summary>
    /// Writes each of this instance's ten fields onto target; these are object references, so
    /// afterwards both instances point at the same components and nothing is cloned. A field left
    /// unassigned here overwrites the target's value too.
    /// </summary>
    public void CopyReferences(EnemyReferences target)
    {
        target.model = model;
        target.codeTransform = codeTransform;
        target.rigidBody = rigidBody;
        target.enemyCollisionCollider = enemyCollisionCollider;
        target.characterAnimator = characterAnimator;
        target.corgiController = corgiController;
        target.character = character;
        target.health = health;
        target.characterHorizontalMovement = characterHorizontalMovement;
        target.damageOnTouch = damageOnTouch;
    }
}
