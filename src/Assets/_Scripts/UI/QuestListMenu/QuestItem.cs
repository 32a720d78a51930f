/*
 * A quest list entry that shows one Quest's title and drives an animator from the quest's state
 * and saved read/updated flags. The flags are stored with ESAsync under keys built from the
 * quest's Id. Start loads Read, and OnEnable loads Updated a frame later. SetSelected marks the
 * quest read, clears updated and saves both. CompareTo supplies the list's sort order.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class QuestItem : MonoBehaviour, System.IComparable<QuestItem>
{
   private static readonly int AnimatorStatus = Animator.StringToHash("status");
   private static readonly int AnimatorRead = Animator.StringToHash("read");
   private static readonly int AnimatorUpdated = Animator.StringToHash("updated");

   private Animator _animator;
   private Image _icon;
   private TMP_Text _titleText;
   private LayoutElement _layoutElement;
   
   
   
   public RectTransform RTransform { get; private set; }
   public Quest Quest { get; set; }
   /// <summary>
   /// Defaults to true until Start loads the saved value, so an entry counts as read before then.
   /// </summary>
   public bool Read { get; private set; } = true;
   public bool Updated { get; private set; }
   public bool Selected { get; private set; }
   
   
   
   private void Awake()
   {
      RTransform = (RectTransform) transform;
      _animator = GetComponent<Animator>();
      _icon = GetComponentInChildren<Image>();
      _titleText = GetComponentInChildren<TMP_Text>();
      _layoutElement = GetComponent<LayoutElement>();
   }

   private void Start()
   {
      Read = ESAsync.Load($"Quest.{Quest.Id}.Read", false);
      
      SetText();
      SetAnimator();
   }
   
   private void OnEnable()
   {
      StartCoroutine(OnEnableCoroutine());
      SetText();
      SetAnimator();
   }

   private IEnumerator OnEnableCoroutine()
   {
      // The one-frame wait matters because OnEnable can run inside Instantiate before the list
      // assigns Quest. By the next frame Quest is set, and the null checks in SetText and
      // SetAnimator cover the earlier call.
      yield return null;
      Updated = ESAsync.Load($"Quest.{Quest.Id}.Updated", false);
      SetAnimator();
   }
   
   
   private void SetText()
   {
      if (Quest == null || !_titleText)
      {
         return;
      }

      name = Quest.Title;
      _titleText.text = Quest.Title;
   }

   private void SetAnimator()
   {
      if (Quest == null || !_animator)
      {
         return;
      }
      
      // The status value is 4 for main story, plus 2 if completed, plus 1 if selected, giving 0 to
      // 7; e.g. a selected, completed side quest gives 3.
      if (Quest.MainStory)
      {
         if (Quest.Completed)
         {
            _animator.SetInteger(AnimatorStatus, Selected ? 7 : 6);
         }
         else
         {
            _animator.SetInteger(AnimatorStatus, Selected ? 5 : 4);
         }
      }
      else
      {
         if (Quest.Completed)
         {
            _animator.SetInteger(AnimatorStatus, Selected ? 3 : 2);
         }
         else
         {
            _animator.SetInteger(AnimatorStatus, Selected ? 1 : 0);
         }
      }

      _animator.SetBool(AnimatorRead, Read);
      // Updated is only pushed while read; an unread entry keeps whatever updated value the
      // animator last had.
      if (Read)
      {
         _animator.SetBool(AnimatorUpdated, Updated);
      }
   }

   public void SetSelected(bool selected)
   {
      Selected = selected;
      
      Read = true;
      Updated = false;
      
      ESAsync.Save($"Quest.{Quest.Id}.Read", Read);
      ESAsync.Save($"Quest.{Quest.Id}.Updated", Updated);
      
      SetAnimator();
   }

   public void ShowInList(bool show)
   {
      _icon.gameObject.SetActive(show);
      _titleText.gameObject.SetActive(show);

      foreach (Transform child in transform)
      {
         child.gameObject.SetActive(show);
      }
   }


   /// <summary>
   /// Puts started quests before unstarted ones, then unfinished before completed, then main story
   /// before side, then orders titles by ordinal comparison. For example, a started unfinished side
   /// quest sorts before a started completed main quest.
   /// </summary>
   public int CompareTo(QuestItem other)
   {
      if (Quest.Started && !other.Quest.Started)
      {
         return -1;
      }
      if (!Quest.Started && other.Quest.Started)
      {
         return 1;
      }

      if (Quest.Completed && !other.Quest.Completed)
      {
         return 1;
      }
      if (!Quest.Completed && other.Quest.Completed)
      {
         return -1;
      }
      
      if (Quest.MainStory && !other.Quest.MainStory)
      {
         return -1;
      }
      if (!Quest.MainStory && other.Quest.MainStory)
      {
         return 1;
      }
      
      return string.Compare(Quest.Title, other.Quest.Title, System.StringComparison.Ordinal);
   }
}
