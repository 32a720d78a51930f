/*
 * While active, deletes each listed key through ESAsync on every play. Keys that do not exist are
 * skipped, and an empty list does nothing.
 */
using System.Collections.Generic;
using MoreMountains.Feedbacks;
using NaughtyAttributes;
using UnityEngine;

[FeedbackPath("EasySave/Delete Variables")]
public class EasySaveDeleteFeedback : MMFeedback
{
    [SerializeField] [ReorderableList] private List<string> variables = new();

    protected override void CustomPlayFeedback(Vector3 position,
        float attenuation = 1)
    {
        if (!Active) return;

        foreach (string variable in variables)
        {
            if (ESAsync.KeyExists(variable))
                ESAsync.DeleteKey(variable);
        }
    }
}
