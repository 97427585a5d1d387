/*
 * Plays a scripted conversation between commander portraits: each line slides up to two portraits
 * in, moves the speaker forward, then slides in a text box and reveals the line one character at a
 * time. Init schedules the first line and subscribes to taps. Each tap goes through AdvanceDialog,
 * which finishes a running reveal, shows the next line, or, after the last line, hides both sides
 * and calls the done callback. The line index moves only when a reveal ends or an empty line is
 * skipped, so it also marks whether the current line is finished. DOTween delays and OnComplete
 * callbacks pass control between these steps.
 */
using System;
using System.Collections;
using UnityEngine;
using TMPro;
using DarkTonic.MasterAudio;
using DG.Tweening;
using HedgehogTeam.EasyTouch;
using TorvaTec.Story;
using LORVIVIOLib;

namespace TorvaTec.UI
{
    public class DialogPanel : MonoBehaviour
    {
        /// <summary>
        /// Resting portrait positions; the speaking variants below differ only by z = -150.
        /// </summary>
        private readonly Vector3 m_commanderLeftPos = new Vector3(-150, 0, 0);
        private readonly Vector3 m_commanderRightPos = new Vector3(400, 0, 0);
        private readonly Vector3 m_commanderLeftSpeakingPos = new Vector3(-150, 0, -150);
        private readonly Vector3 m_commanderRightSpeakingPos = new Vector3(400, 0, -150);
        /// <summary>
        /// Off-screen origins for sliding portraits and text boxes in, and the targets HideSide
        /// slides them back to.
        /// </summary>
        private readonly Vector3 m_commanderStartLeftPos = new Vector3(-850, 0, 0);
        private readonly Vector3 m_commanderStartRightPos = new Vector3(1100, 0, 0);
        private readonly Vector3 m_textBoxRightPos = new Vector3(100, -200, 0);
        private readonly Vector3 m_textBoxStartRightPos = new Vector3(1000, -200, 0);
        private readonly Vector3 m_textBoxLeftPos = new Vector3(-100, -200, 0);
        private readonly Vector3 m_textBoxStartLeftPos = new Vector3(-1000, -200, 0);
        /// <summary>
        /// Parallel to m_commanderColors and indexed by a line's Commander1/Commander2 values; each
        /// color entry is a rich-text opening tag placed before the name.
        /// </summary>
        private readonly string[] m_commanderNames = { "Parmek Padan", "K-R51", "Biala Harik", "Sion Tetsu" };
        private readonly string[] m_commanderColors = { "<color=#4694E1FF>", "<color=#D0323AFF>", "<color=#F6C833FF>", "<color=#879827FF>" };

        public GameObject[] Commanders;
        public GameObject TextBoxLeft;
        public GameObject TextBoxRight;
        public TextMeshProUGUI TextFieldLeft;
        public TextMeshProUGUI TextFieldRight;
        public TextMeshProUGUI CommanderNameLeft;
        public TextMeshProUGUI CommanderNameRight;

        /// <summary>
        /// Portrait currently assigned to each side, set by ShowCommander and read by HideSide;
        /// null until a line has used that side.
        /// </summary>
        private GameObject m_commanderLeft;
        private GameObject m_commanderRight;
        private DialogData.DialogLine m_currentLine;
        /// <summary>
        /// Index of the next line to show; RevealText and the empty-text path in ShowTextBox
        /// increment it once a line is done.
        /// </summary>
        private int m_currentLineIndex;
        /// <summary>
        /// Field being revealed, which AdvanceDialog checks to complete an unfinished reveal on
        /// tap.
        /// </summary>
        private TextMeshProUGUI m_currentTextFieldToPrint;
        private Action m_dialogDoneCallback;
        private DialogData m_dialogData;

        private Tween m_beginDialog;
        private Tween m_endDialog;

        public void Init(DialogData _dialogData, Action _dialogDoneCallback)
        {
            // With no lines nothing is scheduled, taps are not subscribed and the done callback is
            // never invoked.
            if (_dialogData.DialogLines.Count == 0)
            {
                return;
            }

            m_currentLineIndex = 0;
            m_dialogData = _dialogData;
            m_currentLine = _dialogData.DialogLines[m_currentLineIndex];
            m_dialogDoneCallback = _dialogDoneCallback;

            // Half-second pause before the first line; AdvanceDialog ignores taps while this delay
            // runs.
            m_beginDialog = DOVirtual.DelayedCall(0.5f, ShowDialogLine);

            EasyTouch.On_SimpleTap += OnSimpleTap;
        }

        public void AdvanceDialog()
        {
            if (m_beginDialog.IsPlaying())
            {
                return;
            }

            // An index past the end means the last line finished revealing; the m_endDialog check
            // keeps repeated taps during the closing delay from hiding again or invoking the
            // callback twice.
            if (m_currentLineIndex >= m_dialogData.DialogLines.Count)
            {
                if (m_endDialog != null && m_endDialog.IsPlaying())
                {
                    return;
                }

                HideSide(true);
                HideSide(false);

                EasyTouch.On_SimpleTap -= OnSimpleTap;

                m_endDialog = DOVirtual.DelayedCall(0.5f, m_dialogDoneCallback.Invoke);
            }

            else
            {
                // A tap during a reveal shows the whole line at once; RevealText's loop then ends
                // on its next step and advances the index.
                if (m_currentTextFieldToPrint != null && m_currentTextFieldToPrint.maxVisibleCharacters < m_currentTextFieldToPrint.text.Length)
                {
                    m_currentTextFieldToPrint.maxVisibleCharacters = m_currentTextFieldToPrint.text.Length;
                    return;
                }

                var nextLine = m_dialogData.DialogLines[m_currentLineIndex];

                // While the current line is still revealing the index has not moved, so nextLine
                // equals m_currentLine and the tap does nothing.
                if (m_currentLine != nextLine)
                {
                    m_currentLine = nextLine;
                    ShowDialogLine();
                }
            }
        }

        private void OnSimpleTap(Gesture _gesture)
        {
            AdvanceDialog();
        }

        private void OnDestroy()
        {
            EasyTouch.On_SimpleTap -= OnSimpleTap;
        }

        /// <summary>
        /// Commander1 goes on the left and Commander2 on the right, and SideLeft picks the speaker,
        /// so only one of the two ShowCommander calls passes _speaking as true and can trigger
        /// ShowTextBox. A negative index hides that side.
        /// </summary>
        private void ShowDialogLine()
        {
            if (m_currentLine.Commander1 >= 0)
            {
                ShowCommander(Commanders[m_currentLine.Commander1], true, m_currentLine.SideLeft, ShowTextBox);
            }
            else
            {
                HideSide(true);
            }

            if (m_currentLine.Commander2 >= 0)
            {
                ShowCommander(Commanders[m_currentLine.Commander2], false, !m_currentLine.SideLeft, ShowTextBox);
            }
            else
            {
                HideSide(false);
            }
        }

        /// <summary>
        /// Slides the side's text box and portrait to their off-screen origins and deactivates each
        /// when its move ends; the burst sound plays once if either was visible.
        /// </summary>
        private void HideSide(bool _left)
        {
            var animating = false;

            var textBox = _left ? TextBoxLeft : TextBoxRight;

            if (textBox.activeSelf)
            {
                textBox.transform.DOLocalMove(_left ? m_textBoxStartLeftPos : m_textBoxStartRightPos, 0.5f)
                    .OnComplete(() => { textBox.SetActive(false); });

                animating = true;
            }

            var commander = _left ? m_commanderLeft : m_commanderRight;

            if (commander != null && commander.activeSelf)
            {
                commander.transform.DOLocalMove(_left ? m_commanderStartLeftPos : m_commanderStartRightPos, 0.5f)
                    .OnComplete(() => { commander.SetActive(false); });

                animating = true;
            }

            if (animating)
            {
                MasterAudio.PlaySoundAndForget("ui_transition_burst");
            }
        }

        /// <summary>
        /// Each frame in the playing state asks the main camera's GameCamera to zoom.
        /// </summary>
        private void Update()
        {
            if(Game.Instance.GameFsm.GetState() == Game.STATE_PLAYING)
                Camera.main.GetComponent<GameCamera>().Zoom();
        }

        private void ShowTextBox()
        {
            // A line with empty text hides the speaker's box and counts as finished at once, since
            // no reveal will run to increment the index.
            if(m_currentLine.Text == string.Empty)
            {
                (m_currentLine.SideLeft ? TextBoxLeft : TextBoxRight).SetActive(false);
                m_currentLineIndex++;
                return;
            }

            var textBox = m_currentLine.SideLeft ? TextBoxLeft : TextBoxRight;
            var commanderName = m_currentLine.SideLeft ? CommanderNameLeft : CommanderNameRight;

            var commander1Index = m_currentLine.Commander1;
            var commander2Index = m_currentLine.Commander2;

            // The label names the speaker: Commander1 for a left line, Commander2 for a right one.
            // For example SideLeft with Commander1 = 2 gives m_commanderColors[2] +
            // m_commanderNames[2].
            commanderName.text = m_currentLine.SideLeft ? m_commanderColors[commander1Index] + m_commanderNames[commander1Index] : m_commanderColors[commander2Index] + m_commanderNames[commander2Index];

            var textField = m_currentLine.SideLeft ? TextFieldLeft : TextFieldRight;
            // Cleared first so the previous line is not visible while a hidden box slides in.
            textField.text = string.Empty;

            if (!textBox.activeSelf)
            {
                textBox.SetActive(true);
                textBox.transform.rectTransform().anchoredPosition = m_currentLine.SideLeft ? m_textBoxStartLeftPos : m_textBoxStartRightPos;

                textBox.transform.DOLocalMove(m_currentLine.SideLeft ? m_textBoxLeftPos : m_textBoxRightPos, 0.5f);
                textBox.GetComponent<CanvasGroup>().DOFade(1f, 0.5f);
                // The 0.75 s delay lets the 0.5 s slide and fade finish before the reveal starts;
                // a box that is already visible prints right away.
                DOVirtual.DelayedCall(0.75f, () => { PrintText(textField, m_currentLine.Text); });
            }
            else
            {
                PrintText(textField, m_currentLine.Text);
            }
        }

        /// <summary>
        /// Records the portrait for its side, brings it in from off-screen if hidden, and calls
        /// _callback only for the speaker: immediately if it is already shown, otherwise after the
        /// half-second slide-in.
        /// </summary>
        private void ShowCommander(GameObject _commander, bool _left, bool _speaking, Action _callback)
        {
            if (_left)
            {
                m_commanderLeft = _commander;
            }
            else
            {
                m_commanderRight = _commander;
            }

            if (_commander.activeSelf && _speaking)
            {
                _callback();
            }
            else if (!_commander.activeSelf)
            {
                MasterAudio.PlaySoundAndForget("ui_transition_subtle");

                _commander.SetActive(true);
                _commander.transform.localPosition = _left ? m_commanderStartLeftPos : m_commanderStartRightPos;
                _commander.transform.DOLocalMove(_left ? m_commanderLeftPos : m_commanderRightPos, 0.5f).OnComplete(() =>
                {
                    if (_speaking)
                    {
                        _callback();
                    }
                });
            }

            //lower character in text box
            var destinationPos = _speaking ? (_left ? m_commanderLeftSpeakingPos : m_commanderRightSpeakingPos) : (_left ? m_commanderLeftPos : m_commanderRightPos);
            // The 0.5 s delay lets a slide-in end before the portrait moves to its speaking or
            // resting depth; a portrait that is already visible also changes depth this way when
            // the speaker switches.
            _commander.transform.DOLocalMove(destinationPos, 0.5f).SetDelay(0.5f);
        }

        private void PrintText(TextMeshProUGUI _textField, string _text)
        {
            m_currentTextFieldToPrint = _textField;
            m_currentTextFieldToPrint.text = _text;
            m_currentTextFieldToPrint.maxVisibleCharacters = 0;
            StartCoroutine(RevealText());
        }

        /// <summary>
        /// Shows one more character every 0.05 s, so a 40-character line takes about 2 s; at the
        /// end the text sound is stopped and the index increment lets the next tap show the next
        /// line.
        /// </summary>
        private IEnumerator RevealText()
        {
            var textAppearSfx = MasterAudio.PlaySound("ui_text"); //returns an object that contains the playing sound variation

            while (m_currentTextFieldToPrint.maxVisibleCharacters < m_currentTextFieldToPrint.text.Length)
            {
                m_currentTextFieldToPrint.maxVisibleCharacters++;
                yield return new WaitForSeconds(0.05f);
            }

            if (textAppearSfx != null)
            {
                textAppearSfx.ActingVariation.Stop(); //to immediately stop a sound being played, needed if we want the sound to stop before the full sound is played
            }

            m_currentLineIndex++;
        }
    }
}
