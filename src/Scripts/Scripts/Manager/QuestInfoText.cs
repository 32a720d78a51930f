/*
 * Queues quest and mob notifications and types each one out, letter by letter, in a TextMeshPro
 * label, one at a time. The public methods only append entries to questWritingList. Update starts
 * QuestTextCoroutine for the head of that list whenever nothing is being written. The coroutine
 * removes the entry, types it, picks a color and feedback from its status, and animates the label
 * out. It then clears the writing flag so the next entry can start.
 */
using System.Collections;
using System.Collections.Generic;
using FluffyUnderware.DevTools.Extensions;
using Fungus;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using Scripts.Controller.MobsCollectionControllers;
using TMPro;
using UnityEngine;

public class QuestInfoText : MonoBehaviour
{
  /// <summary>
  /// One queued notification. questNewOrNot is typed first, then " - ", then questTitle inside
  /// quotes. questStatus picks the color tag and feedback used for the quoted part.
  /// </summary>
  private class QuestWriting
  {
    public QuestWriting(string newOrNot, string title, string status)
    {
      questNewOrNot = newOrNot;
      questTitle = title;
      questStatus = status;
    }

    public string questNewOrNot;
    public string questTitle;
    public string questStatus;
  }

  [SerializeField]
  private TextMeshProUGUI textTMP;

  [SerializeField]
  private float timeBetweenLetters;

  [SerializeField]
  private float timeBeforeShowingText;

  [SerializeField]
  private float timeAfterTextShows;

  [SerializeField]
  private Animator _animator;

  [SerializeField]
  private GameObject questPopup;

  [Header("Mobs Notifications")]
  [SerializeField]
  Color standardColor;

  [SerializeField]
  Color rareColor;

  [SerializeField]
  Color bossColor;

  [Header("FeedBacks")]
  [SerializeField]
  MMFeedbacks questNewFeedbacks;

  [SerializeField]
  MMFeedbacks questUpdatedFeedbacks;

  [SerializeField]
  MMFeedbacks questDoneFeedbacks;

  [SerializeField]
  MMFeedbacks mobDoneFeedbacks;

  /// <summary>
  /// Pending notifications in arrival order; index 0 is always the next one shown.
  /// </summary>
  List<QuestWriting> questWritingList = new List<QuestWriting>();

  /// <summary>
  /// True from the first step of QuestTextCoroutine until its label is cleared; Update starts
  /// nothing while it is set.
  /// </summary>
  bool writing;

  private void Update()
  {
    // StartCoroutine runs the coroutine up to its first yield at once, so the head entry is
    // already removed and writing set before Update runs again.
    if (questWritingList.Count != 0 && !writing)
    {
      QuestTextCoroutineLauncher();
    }
  }

  //Quest Info Text
  public void QuestText(string questId, string questStatus)
  {
    // When no localized title exists, the English one is used. The title fills the first, white
    // segment and the localized status text fills the quoted segment. The raw questStatus picks
    // the color, so only "New", "Updated" and "Done" get a status color here.
    questWritingList.Add(
      new QuestWriting(
        Localization.GetLocalizedString("Quest." + questId + ".title") !=
        null
          ? Localization.GetLocalizedString("Quest." + questId + ".title")
          : Localization.GetEnglishString("Quest." + questId +
                                          ".title"),
        Localization.GetLocalizedString("Quest." + questStatus),
        questStatus
      )
    );
  }

  /// <summary>
  /// Same layout as QuestText with the status fixed to "New", which selects the New color tag and
  /// questNewFeedbacks.
  /// </summary>
  public void NewQuestText(string questId)
  {
    questWritingList.Add(
      new QuestWriting(
        Localization.GetLocalizedString("Quest." + questId + ".title") !=
        null
          ? Localization.GetLocalizedString("Quest." + questId + ".title")
          : Localization.GetEnglishString("Quest." + questId + ".title"),
        Localization.GetLocalizedString("Quest.New"), "New"
      )
    );
  }

  /// <summary>
  /// Same layout with the status fixed to "Updated", which selects its color tag and
  /// questUpdatedFeedbacks.
  /// </summary>
  public void UpdatedQuestText(string questId)
  {
    questWritingList.Add(
      new QuestWriting(
        Localization.GetLocalizedString("Quest." + questId + ".title") !=
        null
          ? Localization.GetLocalizedString("Quest." + questId + ".title")
          : Localization.GetEnglishString("Quest." + questId + ".title"),

        Localization.GetLocalizedString("Quest.Updated"), "Updated"
      )
    );
  }

  /// <summary>
  /// Same layout with the status fixed to "Done", which also opens questPopup through
  /// CloseQuestPopup.
  /// </summary>
  public void DoneQuestText(string questId)
  {
    questWritingList.Add(
      new QuestWriting(
        Localization.GetLocalizedString("Quest." + questId + ".title") !=
        null
          ? Localization.GetLocalizedString("Quest." + questId + ".title")
          : Localization.GetEnglishString("Quest." + questId +
                                          ".title"),

        Localization.GetLocalizedString("Quest.Done"), "Done"
      )
    );
  }

  public void NotifyMobVisible(string enemyId, Mob mob)
  {
    // The prefix is lowercased and then its first character is uppercased; for example "ABC"
    // becomes "Abc".
    string startText = Localization.GetLocalizedString("TMPRO.Text (TMP).-3016232").ToLower();
    startText = startText.Remove(0, 1).Insert(0, startText[0].ToString().ToUpper());

    // Uses the localized enemy name, or the English one when no localized name exists.
    string questTitle = Localization.GetLocalizedString(enemyId + ".Name") !=
                        null
      ? Localization.GetLocalizedString(enemyId + ".Name")
      : Localization.GetEnglishString(enemyId + ".Name");

    // The mob is queued only if a name was found in either table. The status "mob." + mob.Type
    // selects the rarity color and mobDoneFeedbacks.
    if (questTitle != null)
      questWritingList.Add(
        new QuestWriting(
          startText,
          questTitle,
          "mob." + mob.Type
        )
      );
  }

  #region QuestTextCoroutine

  /// <summary>
  /// Always shows the oldest queued entry.
  /// </summary>
  void QuestTextCoroutineLauncher()
  {
    StartCoroutine(QuestTextCoroutine(questWritingList[0]));
  }

  IEnumerator QuestTextCoroutine(QuestWriting questWriting)
  {
    if (writing)
      yield break;

    // A null entry is dropped without setting writing, so Update tries the next entry on a later
    // frame.
    if (questWriting == null)
    {
      questWritingList.RemoveAt(0);
      yield break;
    }

    textTMP.gameObject.SetActive(true);
    writing = true;
    // Opens a white color tag so the prefix and separator are white; the status tag added later
    // recolors only what follows it.
    textTMP.text += "<color=\"white\">";
    // The entry is removed after writing is set, so Update cannot pick it again.
    questWritingList.RemoveAt(0);
    yield return new WaitForSeconds(timeBeforeShowingText);

    string intermedio = " - ";
    for (int i = 0; i < questWriting.questNewOrNot.Length; i++)
    {
      textTMP.text += questWriting.questNewOrNot[i];
      yield return new WaitForSeconds(timeBetweenLetters);
    }

    for (int i = 0; i < intermedio.Length; i++)
    {
      textTMP.text += intermedio[i];
      yield return new WaitForSeconds(timeBetweenLetters);
    }

    // The status tag goes in before the opening quote, so the quotes and the title share that
    // color. A status matching no branch adds no tag and plays no feedback, leaving the whole line
    // white.
    if (questWriting.questStatus == "New")
    {
      textTMP.text += "<color=#934EFF>";
      questNewFeedbacks?.PlayFeedbacks();
    }
    else if (questWriting.questStatus == "Updated")
    {
      textTMP.text += "<color=#FFA200>";
      questUpdatedFeedbacks?.PlayFeedbacks();
    }
    else if (questWriting.questStatus == "Done")
    {
      textTMP.text += "<color=#00FF8D>";
      // Started by name as a separate coroutine, so the popup's 4 seconds run independently of
      // this text.
      StartCoroutine("CloseQuestPopup");
      questDoneFeedbacks?.PlayFeedbacks();
    }
    else if (questWriting.questStatus == "mob.Standard")
    {
      textTMP.text += "<color=" + standardColor.ToHtml() + ">";
      mobDoneFeedbacks?.PlayFeedbacks();
    }
    else if (questWriting.questStatus == "mob.Rare")
    {
      textTMP.text += "<color=" + rareColor.ToHtml() + ">";
      mobDoneFeedbacks?.PlayFeedbacks();
    }
    else if (questWriting.questStatus == "mob.Boss")
    {
      textTMP.text += "<color=" + bossColor.ToHtml() + ">";
      mobDoneFeedbacks?.PlayFeedbacks();
    }

    textTMP.text += "\"";

    yield return new WaitForSeconds(timeBetweenLetters);

    for (int i = 0; i < questWriting.questTitle.Length; i++)
    {
      textTMP.text += questWriting.questTitle[i];
      yield return new WaitForSeconds(timeBetweenLetters);
    }

    textTMP.text = textTMP.text + "\"";
    // Holds the finished line, sets the animator's "status" to 1, and allows a fixed 2 seconds
    // before clearing the label and resetting "status" to 0.
    yield return new WaitForSeconds(timeAfterTextShows);
    _animator.SetInteger("status", 1);
    yield return new WaitForSeconds(2.0f);
    textTMP.text = "";
    _animator.SetInteger("status", 0);
    // Writing is cleared only after the label is emptied, so the next entry starts on a blank
    // label.
    writing = false;
    textTMP.gameObject.SetActive(false);
  }

  #endregion

  /// <summary>
  /// Shows questPopup for a fixed 4 seconds and then hides it.
  /// </summary>
  IEnumerator CloseQuestPopup()
  {
    questPopup.SetActive(true);
    yield return new WaitForSeconds(4.0f);
    questPopup.SetActive(false);
  }
}
