/*
 * Draws the link between two AbilityTreeNodes. Awake adds the path to both nodes' paths lists,
 * which is what lets a node see its neighbours. Update sets an Animator "status" each frame: 3
 * when both perks are acquired, 1 when one is, and 0 otherwise or when either end has no perk or
 * id 0. In the editor, gizmos draw red lines from the path to both nodes.
 */
using UnityEngine;

public class AbilityTreePath : MonoBehaviour
{
    [SerializeField] private AbilityTreeNode fromNode;
    [SerializeField] private AbilityTreeNode toNode;

    private Animator _animator;
    private static readonly int AnimatorStatus = Animator.StringToHash("status");

    public AbilityTreeNode FromNode
    {
        get => fromNode;
        set => fromNode = value;
    }

    public AbilityTreeNode ToNode
    {
        get => toNode;
        set => toNode = value;
    }

    private void Awake()
    {
        _animator = GetComponent<Animator>();

        if (fromNode != null) fromNode.paths.Add(this);
        if (toNode != null) toNode.paths.Add(this);
    }

    private void Update()
    {
        // A path missing either end keeps whatever animator status it last had.
        if (!fromNode || !toNode) return;

        if (fromNode.Perk == null || toNode.Perk == null || fromNode.PerkId == 0 || toNode.PerkId == 0)
            _animator.SetInteger(AnimatorStatus, 0);
        else if (fromNode.Perk.Acquired && toNode.Perk.Acquired)
            _animator.SetInteger(AnimatorStatus, 3);
        else if (fromNode.Perk.Acquired || toNode.Perk.Acquired)
            _animator.SetInteger(AnimatorStatus, 1);
        else
            _animator.SetInteger(AnimatorStatus, 0);
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;

        Gizmos.DrawLine(transform.position, fromNode.transform.position);
        Gizmos.DrawLine(transform.position, toNode.transform.position);
    }
}
