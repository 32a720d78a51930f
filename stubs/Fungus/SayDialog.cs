// Stand-in for Fungus's SayDialog and its Say command: the dialog writes each line into its story text through its Writer,
// waits for the next-line input, and fades out and deactivates itself once a line that fades when done is over.
using System;
using System.Collections;
using TMPro;
using UnityEngine;

namespace Fungus
{
    /// <summary>
    /// Say.OnEnter takes its set dialog, or else the one SayDialog.GetSayDialog gives, activates
    /// it, fills in flowchart variables and calls Say. Say starts DoSay as a coroutine, which stops
    /// any line still being written and waits for the Writer to finish. It then sets full alpha and
    /// hands the text to the Writer, whose completion calls Continue on the command. Once writing
    /// ends, Update fades a dialog flagged to fade when done over fadeDuration seconds and
    /// deactivates it.
    /// </summary>
    public class SayDialog : MonoBehaviour
    {
        [SerializeField] protected TMP_Text storyText;
        [SerializeField] protected float fadeDuration = 0.25f;

        [NonSerialized] Writer writer;
        [NonSerialized] bool fadeWhenDone;
        [NonSerialized] float alpha = 1f;

        // The dialog that the last Say command used.
        public static SayDialog ActiveSayDialog { get; set; }

        // The text the dialog shows.
        public virtual string StoryText => GetWriter().Text;

        // The active dialog, else one in the scene, else a new plain one.
        public static SayDialog GetSayDialog()
        {
            if (ActiveSayDialog != null) return ActiveSayDialog;
            var dialog = FindObjectOfType<SayDialog>(true);
            if (dialog == null)
            {
                var go = new GameObject("SayDialog");
                dialog = go.AddComponent<SayDialog>();
                var text = new GameObject("StoryText", typeof(RectTransform), typeof(TextMeshProUGUI));
                text.transform.SetParent(go.transform, false);
                dialog.storyText = text.GetComponent<TMP_Text>();
            }
            ActiveSayDialog = dialog;
            return dialog;
        }

        public virtual Writer GetWriter()
        {
            if (writer == null)
            {
                writer = GetComponent<Writer>();
                if (writer == null) writer = gameObject.AddComponent<Writer>();
            }
            if (writer.TargetTextObject == null && storyText != null) writer.TargetTextObject = storyText.gameObject;
            return writer;
        }

        public virtual void SetActive(bool state) => gameObject.SetActive(state);

        public virtual void Say(string text, bool clearPrevious, bool waitForInput, bool fadeWhenDone, bool stopVoiceover, AudioClip voiceOverClip, Action onComplete)
        {
            StartCoroutine(DoSay(text, clearPrevious, waitForInput, fadeWhenDone, stopVoiceover, voiceOverClip, onComplete));
        }

        public virtual IEnumerator DoSay(string text, bool clearPrevious, bool waitForInput, bool fadeWhenDone, bool stopVoiceover, AudioClip voiceOverClip, Action onComplete)
        {
            var w = GetWriter();
            if (w.IsWriting)
            {
                w.Stop();
                while (w.IsWriting) yield return null;
            }
            this.fadeWhenDone = fadeWhenDone;
            SetAlpha(1f);
            yield return w.Write(text, clearPrevious, waitForInput, stopVoiceover, voiceOverClip, onComplete);
        }

        public virtual void Stop() => GetWriter().Stop();

        // Once nothing is being written, a dialog that fades when done fades out and deactivates.
        protected virtual void Update()
        {
            if (GetWriter().IsWriting || !fadeWhenDone) return;
            SetAlpha(fadeDuration > 0f ? alpha - Time.deltaTime / fadeDuration : 0f);
            if (alpha > 0f) return;
            fadeWhenDone = false;
            SetActive(false);
        }

        void SetAlpha(float value)
        {
            alpha = Mathf.Clamp01(value);
            var group = GetComponent<CanvasGroup>();
            if (group != null) group.alpha = alpha;
        }
    }

    [CommandInfo("Narrative", "Say", "Writes text in a dialog box.")]
    public class Say : Command, ILocalizable
    {
        [TextArea(5, 10)] [SerializeField] protected string storyText = "";
        [SerializeField] protected bool fadeWhenDone = true;
        [SerializeField] protected bool waitForClick = true;
        [SerializeField] protected SayDialog setSayDialog;

        [NonSerialized] SayDialog sayDialog;

        public override void OnEnter()
        {
            sayDialog = setSayDialog != null ? setSayDialog : SayDialog.GetSayDialog();
            SayDialog.ActiveSayDialog = sayDialog;
            sayDialog.SetActive(true);
            var flowchart = GetFlowchart();
            string text = flowchart != null ? flowchart.SubstituteVariables(storyText) : storyText;
            sayDialog.Say(text, true, waitForClick, fadeWhenDone, true, null, () => Continue());
        }

        public override void OnStopExecuting()
        {
            if (sayDialog != null) sayDialog.Stop();
        }

        public virtual string GetStandardText() => storyText;

        public virtual void SetStandardText(string standardText) => storyText = standardText;

        public virtual string GetDescription() => "";

        public virtual string GetStringId()
        {
            var flowchart = GetFlowchart();
            return "SAY." + (flowchart != null ? flowchart.LocalizationId : "") + "." + itemId;
        }
    }
}
