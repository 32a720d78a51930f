/*
 * Holds the player's soul on a character: TakeSoul spawns the soul prefab above the collider and
 * plays the take feedbacks, while RecoverSoul, also run from the Health death event, destroys it,
 * calls KingVariables._characterSoul.RecoverSoul and plays the return feedbacks. Start takes the
 * soul back when saved data names this object's fileKey as the container. Editor buttons assign
 * keys from scene name and instance ID and check them for duplicates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.SceneManagement;

public class CharacterSoulContainer : MonoBehaviour
{
    [SerializeField] private GameObject soulPrefab;
    [SerializeField] 
    private float yOffset = 2f;

    [SerializeField, ReadOnly]
    public string fileKey = string.Empty;

    [Header("Feedbacks")] 
    [SerializeField] private MMFeedbacks takeSoulFeedbacks;
    [SerializeField] private MMFeedbacks returnSoulFeedbacks;
    public Health _health;
    
    public Transform instantiateInThisTransform;
    private Collider2D _enemyCollider;

    public string FileKey
    {
        get => fileKey;
        private set => fileKey = value;
    }
    [ShowNativeProperty] public bool HasSoul { get; private set; }
    private CharacterSoulTiny _soul;
    public CharacterSoulTiny Soul => _soul;

    private void Awake()
    {
        
        CharacterSoulContainer[] damageOnTouchComponents = GetComponents<CharacterSoulContainer>();
        // Only the first CharacterSoulContainer on the object survives; extra copies destroy
        // themselves before subscribing to OnDeath, so a death runs RecoverSoul once.
        if (this != damageOnTouchComponents[0])
        {
            Destroy(this);
            return;
        }

        if (_health == null)
        {
            if (TryGetComponent(out _health))
                _health.OnDeath += OnDeath;
        }
        else
            _health.OnDeath += OnDeath;
        
        _enemyCollider = GetComponent<Collider2D>();
    }

    private void Start()
    {
        // The serialized prefab is replaced by GameManager's KingTinySoul here, before TakeSoul
        // can use it.
        soulPrefab = GameManager.Instance.KingTinySoul;
        if (ESAsync.KeyExists("CharacterSoul.DarkMatter") && ESAsync.Load("CharacterSoul.Container", "NONE").Equals(FileKey))
            TakeSoul();
    }

    private void Reset()
    {
        // Reset runs when the component is added or reset in the editor; an existing key is kept.
        if (fileKey == string.Empty)
            fileKey = $"{SceneManager.GetActiveScene().name}-{GetInstanceID()}";
    }

    [Button()]
    public void SetAllKeys()
    {
        foreach (CharacterSoulContainer container in FindObjectsOfType<CharacterSoulContainer>())
        {
            container.fileKey = $"{container.gameObject.scene.name}-{container.GetInstanceID()}";
        }
    }

    [Button]
    private void FindDuplicatedKeys()
    {
        CharacterSoulContainer[] containers = FindObjectsOfType<CharacterSoulContainer>();
        // With a set, fewer distinct keys than containers means at least two containers share a
        // key.
        HashSet<string> keysHash = new HashSet<string>(containers.Select(csc => csc.fileKey));
        if (keysHash.Count < containers.Length)
            Debug.Log("Hay claves duplicadas");
        else if (keysHash.Count > containers.Length)
            Debug.Log("Hay mas claves que objetos");
        else
            Debug.Log("NO hay claves duplicadas");
    }

    private void OnDeath()
    {
        RecoverSoul();
    }

    public void RecoverSoul()
    {
        // The HasSoul guards make repeated TakeSoul or RecoverSoul calls do nothing.
        if(!HasSoul) return;
        HasSoul = false;
        _soul.PickFeedbacks?.PlayFeedbacks();
        Destroy(_soul.gameObject);
        KingVariables._characterSoul.RecoverSoul();
        takeSoulFeedbacks?.StopFeedbacks();
        returnSoulFeedbacks?.PlayFeedbacks();
    }
    
    public void TakeSoul()
    {
        if(HasSoul) return;
        HasSoul = true;
        _soul = Instantiate(soulPrefab, Vector3.zero, Quaternion.identity).GetComponent<CharacterSoulTiny>();
        _soul.transform.SetParent(instantiateInThisTransform != null ? instantiateInThisTransform : transform, true);
        // Height is the collider's half-height plus yOffset divided by world Y scale; for example
        // extents.y 1, yOffset 2 and lossyScale.y 2 give local y 1 + 2/2 = 2.
        _soul.transform.localPosition = new Vector3(0, _enemyCollider.bounds.extents.y + yOffset / transform.lossyScale.y, 0);
        _soul.transform.localRotation = Quaternion.identity;
        returnSoulFeedbacks?.StopFeedbacks();
        takeSoulFeedbacks?.PlayFeedbacks();
    }
}
