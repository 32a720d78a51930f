// Stand-in for Fungus's Writer and IWriterListener: writes a text glyph by glyph into a Text or TMP_Text at a speed in
// characters per second, waits for the next-line input if asked, and tells the listeners on its object and below.
using System;
using System.Collections;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Fungus
{
    public interface IWriterListener
    {
        void OnInput();
        void OnStart(AudioClip audioClip);
        void OnPause();
        void OnResume();
        void OnEnd(bool stopAudio);
        void OnAllWordsWritten();
        void OnGlyph();
        void OnVoiceover(AudioClip voiceOverClip);
    }

    public class Writer : MonoBehaviour
    {
        // The object whose Text or TMP_Text is written to (this object when not set).
        [SerializeField] protected GameObject targetTextObject;
        // Characters per second; 0 writes the whole text at once.
        [SerializeField] protected float writingSpeed = 60f;

        [NonSerialized] bool inputFlag;
        [NonSerialized] bool exitFlag;

        public virtual bool IsWriting { get; protected set; }
        public virtual bool IsWaitingForInput { get; protected set; }
        public virtual GameObject TargetTextObject { get => targetTextObject; set => targetTextObject = value; }
        public virtual float WritingSpeed { get => writingSpeed; set => writingSpeed = value; }

        // The text shown by the target.
        public virtual string Text
        {
            get
            {
                var go = targetTextObject != null ? targetTextObject : gameObject;
                var tmp = go.GetComponent<TMP_Text>();
                if (tmp != null) return tmp.text;
                var text = go.GetComponent<Text>();
                return text != null ? text.text : "";
            }
            set
            {
                var go = targetTextObject != null ? targetTextObject : gameObject;
                var tmp = go.GetComponent<TMP_Text>();
                if (tmp != null) tmp.text = value;
                var text = go.GetComponent<Text>();
                if (text != null) text.text = value;
            }
        }

        // The player's "next line" input: finishes the line being written, or ends the wait for input.
        public virtual void OnNextLineEvent()
        {
            if (!IsWriting) return;
            inputFlag = true;
            Notify(l => l.OnInput());
        }

        public virtual void Stop()
        {
            if (IsWriting) exitFlag = true;
        }

        // Fungus's text tags ({w=1}, {b} ...) are not drawn: they are left out of the written text.
        public virtual IEnumerator Write(string content, bool clear, bool waitForInput, bool stopAudio, AudioClip audioClip, Action onComplete)
        {
            string glyphs = Regex.Replace(content ?? "", @"\{[^}]*\}", "");
            if (clear) Text = "";
            string start = Text;
            IsWriting = true;
            inputFlag = false;
            exitFlag = false;
            Notify(l => l.OnStart(audioClip));

            float wait = 0f;
            for (int i = 0; i < glyphs.Length && !exitFlag; i++)
            {
                if (inputFlag) break;
                Text = start + glyphs.Substring(0, i + 1);
                Notify(l => l.OnGlyph());
                if (writingSpeed <= 0f) continue;
                wait += 1f / writingSpeed;
                while (wait > 0f && !inputFlag && !exitFlag)
                {
                    yield return null;
                    wait -= Time.deltaTime;
                }
            }
            if (!exitFlag)
            {
                Text = start + glyphs;
                Notify(l => l.OnAllWordsWritten());
                if (waitForInput)
                {
                    inputFlag = false;
                    IsWaitingForInput = true;
                    while (!inputFlag && !exitFlag) yield return null;
                    IsWaitingForInput = false;
                }
            }
            IsWriting = false;
            Notify(l => l.OnEnd(stopAudio));
            if (!exitFlag) onComplete?.Invoke();
        }

        // Deactivation ends the writing coroutine.
        protected virtual void OnDisable()
        {
            IsWriting = false;
            IsWaitingForInput = false;
        }

        void Notify(Action<IWriterListener> call)
        {
            foreach (var listener in GetComponentsInChildren<IWriterListener>(true)) call(listener);
        }
    }
}
