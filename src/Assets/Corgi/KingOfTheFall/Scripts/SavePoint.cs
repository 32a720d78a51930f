/*
 * Pickable item that, when picked, calls SavePoint on the SkillController found on
 * KingVariables._skillController or its children.
 */
using MoreMountains.CorgiEngine;
using Scripts.Controller;
using UnityEngine;

public class SavePoint : PickableItem
{
    private Collider2D _collider2D;
    private SkillController _skillController;
    
    protected override void Pick()
    {
        KingVariables._skillController.GetComponentInChildren<SkillController>().SavePoint();
    }
}
