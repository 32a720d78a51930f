/*
 * A pickup that, when picked, adds one dark matter to the controller found under the king.
 */
using Scripts.Controller;
using UnityEngine;
using MoreMountains.CorgiEngine;

public class DarkMatter : PickableItem
{
    Collider2D _collider2D;
    SkillController _skillController;

    protected override void Pick()
    {
        KingVariables._theKing.GetComponentInChildren<DarkMatterController>().AddDarkMatter(1);
    }
}
