/*
 * Fungus flowchart commands in the QuestSystem category that move values between flowchart
 * variables and game state. They cover quest stages in the persistent QuestManager, the king's
 * soul flag, the quest popup text, and boolean or integer values saved through ESAsync. Each
 * OnEnter does its work synchronously and then calls Continue so the flowchart proceeds to the
 * next command.
 */
using Fungus;
using MoreMountains.Tools;
using Scripts.Controller.MobsCollectionControllers;
using UnityEngine;

[CommandInfo("QuestSystem",
    "Get Quest Current Stage",
    "Store in a variable the current stage of a quest.")]
public class GetQuestStage : Command
{
    [SerializeField] private QuestManager.QuestId questId;
    
    [SerializeField, VariableProperty(typeof(IntegerVariable))]
    protected IntegerVariable storeVariable;
    
    public override void OnEnter()
    {
        // Overwrites storeVariable with the stage QuestManager reports for questId.
        storeVariable.Value = PersistentSingleton<QuestManager>.Instance.GetQuestStage(questId);
        Continue();
    }
}


[CommandInfo("QuestSystem",
    "Set Quest Current Stage",
    "Set the current stage of a quest.")]
public class SetQuestStage : Command
{
    [SerializeField] private QuestManager.QuestId questId;
    [SerializeField] private int stage;
    
    [SerializeField, VariableProperty(typeof(IntegerVariable))]
    protected IntegerVariable updateVariable;
    
    public override void OnEnter()
    {
        PersistentSingleton<QuestManager>.Instance.SetQuestStage(questId, stage);

        // updateVariable is optional; when it is unassigned the stage is kept only in
        // QuestManager.
        if (updateVariable)
        {
            updateVariable.Value = stage;
        }

        // The Quest3 stage is also mirrored into the static
        // MobsCollectionController.CurrentQuest3State.
        if (questId == QuestManager.QuestId.Quest3)
        {
            MobsCollectionController.CurrentQuest3State = stage;
        }

        Continue();
    }
}

[CommandInfo("QuestSystem",
    "Load Has Soul",
    "Store in a variable if king has soul.")]
public class LoadHasSoul : Command
{
    [SerializeField, VariableProperty(typeof(BooleanVariable))]
    protected BooleanVariable storeVariable;

    public override void OnEnter()
    {
        storeVariable.Value = KingVariables._characterSoul.HasSoul;
        
        Continue();
    }
}

[CommandInfo("QuestSystem",
    "Launch Quest PopUp",
    "Launch Quest PopUp")]
public class LaunchQuestPopUp : Command
{
    [SerializeField] private QuestManager.QuestId questId;
    [SerializeField] private QuestManager.QuestNewUpdatedDone questNewUpdatedDone;
    
    public override void OnEnter()
    {
        // The popup is optional: with no QuestInfoText in the scene the command just continues.
        // The enum member names are passed as text, e.g. Quest3.
        var questText = UnityEngine.Object.FindObjectOfType<QuestInfoText>();
        if (questText != null)
        {
            questText.QuestText(questId.ToString(), questNewUpdatedDone.ToString());    
        }

        Continue();
    }
}


[CommandInfo("QuestSystem",
    "Save Fungus Variable ES3",
    "Set the current stage of a quest.")]
public class SaveFungusVariableES3 : Command
{
    [SerializeField] protected string ES3VariableName;
    
    [SerializeField, VariableProperty(typeof(BooleanVariable))]
    protected BooleanVariable updateVariable;
    
    public override void OnEnter()
    {
        // Saves the boolean variable's current value under the configured key.
        ESAsync.Save<bool>(ES3VariableName, updateVariable.Value);
        Continue();
    }
}



[CommandInfo("QuestSystem",
    "Save Fungus Bool ES3",
    "Set the current stage of a quest.")]
public class SaveFungusBoolES3 : Command
{
    [SerializeField] protected string ES3VariableName;
    
    public override void OnEnter()
    {
        // Always writes true, setting a flag under the key regardless of any flowchart variable.
        ESAsync.Save<bool>(ES3VariableName, true);
        Continue();
    }
}


[CommandInfo("QuestSystem",
    "Load Fungus Variable ES3",
    "Store in a variable the current stage of a quest.")]
public class LoadFungusVariableES3 : Command
{
    [SerializeField] private string ES3VariableName;
    
    [SerializeField, VariableProperty(typeof(BooleanVariable))]
    protected BooleanVariable storeVariable;
    
    public override void OnEnter()
    {
        // When the key was never saved, storeVariable keeps its current flowchart value instead of
        // being set to false.
        if (ESAsync.KeyExists(ES3VariableName))
        {
            storeVariable.Value = ESAsync.Load<bool>(ES3VariableName, false);
        }
        Continue();
    }
}

[CommandInfo("QuestSystem",
    "Load Coins ES3",
    "Store in a variable the current coins.")]
public class LoadCoinsES3 : Command
{
    [SerializeField] private string ES3VariableName;
    
    [SerializeField, VariableProperty(typeof(IntegerVariable))]
    protected IntegerVariable storeVariable;
    
    public override void OnEnter()
    {
        // A missing key leaves storeVariable unchanged, so the coin count keeps whatever value the
        // flowchart already held.
        if (ESAsync.KeyExists(ES3VariableName))
        {
            storeVariable.Value = ESAsync.Load<int>(ES3VariableName, 0);
        }
        Continue();
    }
}
