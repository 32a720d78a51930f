/*
 * Queues localized item names and types each one out in turn as a quoted name followed by the
 * localized Item.Obtained text. ItemObtainedText and ObtainedText add entries to the queue. Update
 * starts the typing coroutine for the first entry whenever nothing is being written. The coroutine
 * removes that entry, types it letter by letter, plays the animator exit, clears the text and
 * resets writing so the next entry can start.
 */
using System.Collections;
using System.Collections.Generic;
using Fungus;
using MoreMountains.Feedbacks;
using TMPro;
using UnityEngine;

public class ItemObtainedInfoText : MonoBehaviour
{
    [SerializeField] TextMeshProUGUI textTMP;
    [SerializeField] float timeBetweenLetters;
    [SerializeField] float timeBeforeShowingText;
    [SerializeField] float timeAfterTextShows;
    [SerializeField] Animator _animator;
    bool writing = false;
    List<string> itemObtainedList = new List<string>();

    [Header("FeedBacks")]
    [SerializeField] MMFeedbacks itemFeedbacks;

    void Update()
    {
        // StartCoroutine runs until the first yield, so writing is already true when this returns
        // and the same entry is never started twice.
        if (itemObtainedList.Count!=0 && !writing)
        {
            ItemObtainedTextLauncherCoroutine();
        }
    }

    void ItemObtainedTextLauncherCoroutine()
    {
        StartCoroutine(ItemObtainedTextCoroutine(itemObtainedList[0]));
    }

    public void ItemObtainedText(string itemReference)
    {
        // The key is "Item." plus the reference; when the localized lookup is null, the English
        // string is used.
        itemObtainedList.Add(Localization.GetLocalizedString("Item." + itemReference)!=null 
            ? Localization.GetLocalizedString("Item." + itemReference) 
            : Localization.GetEnglishString("Item." + itemReference));
    }
    public void ObtainedText(string itemReference)
    {
        itemObtainedList.Add(Localization.GetLocalizedString("Item." + itemReference) != null 
            ? Localization.GetLocalizedString("Item." + itemReference) 
            : Localization.GetEnglishString("Item." + itemReference));
    }

    IEnumerator ItemObtainedTextCoroutine(string itemReference)
    {
        if (writing)
        {
            yield break;
        }
        // An entry whose lookups both returned null is dropped without showing anything.
        if (itemReference == null)
        {
            itemObtainedList.RemoveAt(0);
            yield break;
        }
        textTMP.gameObject.SetActive(true);
        writing = true;
        itemFeedbacks?.PlayFeedbacks();
        // The colour tag stays open until the text is cleared, so everything typed after it shows
        // yellow.
        textTMP.text += "<color=\"yellow\">";
        itemObtainedList.RemoveAt(0);
        yield return new WaitForSeconds(timeBeforeShowingText);
        textTMP.text += "\"";
        yield return new WaitForSeconds(timeBetweenLetters);
        // Typing time grows with length: a five-letter name at 0.05 s per letter takes 0.05 for
        // the quote plus 5*0.05, which is 0.3 s in all.
        for (int i = 0; i < itemReference.Length; i++)
        {
            textTMP.text += itemReference[i].ToString();
            yield return new WaitForSeconds(timeBetweenLetters);
        }
        textTMP.text += "\" ";
        string obtenido = Localization.GetLocalizedString("Item.Obtained"); ;
        for (int i = 0; i < obtenido.Length; i++)
        {
            textTMP.text += obtenido[i].ToString();
            yield return new WaitForSeconds(timeBetweenLetters);
        }
        yield return new WaitForSeconds(timeAfterTextShows);
        _animator.SetInteger("status", 1);
        yield return new WaitForSeconds(2f);
        // The text is cleared only after the 2 s exit wait, and writing is reset last so the next
        // entry starts on an empty box.
        textTMP.text = "";
        _animator.SetInteger("status", 0);
        writing = false;
        textTMP.gameObject.SetActive(false);
    }
}
