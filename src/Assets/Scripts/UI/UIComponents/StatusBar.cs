/*
 * Shows a fading status panel with one of three kinds of content: help text for connection
 * actions, a description for gear cards, or a stats readout for a selected city node. Start loads
 * the help entries from a Resources text file and hides the panel. Callers pick content through
 * one of the SetStatusBarType overloads and show or hide it with ToggleStatusBar. While a node is
 * shown, Update refreshes its booster and debuff readouts once per second. When the fade-out
 * completes, the node is cleared and the type is reset to NONE.
 */
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using TorvaTec;
using UnityEngine;
using UnityEngine.UI;
using LORVIVIOLib;

namespace TorvaTec
{
    public class StatusBar : MonoBehaviour
    {
        public RectTransform StatusBarPanel;
        public Image StatusBarIcon;
        public TextMeshProUGUI StatusBarHeader;
        public TextMeshProUGUI StatusBarText;
        public GameObject StatusBarComplexText;
        public TextMeshProUGUI[] StatusBarTextColumn;

        public TextMeshProUGUI DebuffText;
        public TextMeshProUGUI BoosterText;

        public GameObject BoosterDisplay;
        public Image BoosterFill;
        public Image BoosterIcon;

        public GameObject DebuffDisplay;
        public Image DebuffFill;
        public Image DebuffIcon;

        /// <summary>
        /// Seconds between refreshes of the booster and debuff readouts while a node is shown.
        /// </summary>
        public const float TEXT_TIMER_UPDATE = 1f;

        /// <summary>
        /// Number of stars earned at which connection help stops being shown during play.
        /// </summary>
        public const int STATUS_BAR_HELP_STARS_THRESHOLD = 6;

        /// <summary>
        /// One line of the status bar data file; the constants are the field positions after a line
        /// is split on ';'.
        /// </summary>
        private struct StatusBarData
        {
            public const int TYPE_DATA = 0;
            public const int ICON_DATA = 1;
            public const int HEADER_DATA = 2;
            public const int TEXT_DATA = 3;

            public StatusBarType Type;
            public Sprite Icon;
            public string Header;
            public string Text;
        }

        private List<StatusBarData> m_statusDataList;

        private Node m_node;
        private StatusBarType m_currentType;
        /// <summary>
        /// Counts down in Update and is reset to TEXT_TIMER_UPDATE after each refresh.
        /// </summary>
        private float m_updateTextTimer;

        /// <summary>
        /// Order matters: ToggleStatusBar treats every value before GEAR_CARD as connection help,
        /// and data file lines name types by their integer position.
        /// </summary>
        public enum StatusBarType
        {
            MAKE_CONNECTION,
            SUPPORT_CONNECTION,
            NEUTRAL_CONNECTION,
            ATTACK_CONNECTION,
            COUNTER_CONNECTION,
            CUT_CONNECTION1,
            CUT_CONNECTION2,
            INVALID_CONNECTION1,
            INVALID_CONNECTION2,
            GEAR_CARD,
            NODE_INFO,
            NONE
        }

        private void Start ()
        {
            LoadStatusBarData();
			
            m_updateTextTimer = TEXT_TIMER_UPDATE;

            StatusBarPanel.gameObject.SetActive( false );
            // The panel starts inactive and transparent, so the first ToggleStatusBar fade starts
            // from zero.
            StatusBarPanel.GetComponent<CanvasGroup>().alpha = 0.0f;
        }

        public void ToggleStatusBar( bool _fadeIn )
        {
            // Once the player has enough stars during play, a fade-in request for any connection
            // help type becomes a fade-out; for example, ATTACK_CONNECTION with six stars hides
            // the bar.
            if ( Game.Instance.IsPlaying() && Game.Instance.Player.PersistentData.NumStarsEarned >= STATUS_BAR_HELP_STARS_THRESHOLD )
            {
                if ( m_currentType < StatusBarType.GEAR_CARD )
                {
                    _fadeIn = false;
                }
            }

            // Stops a running fade first, so a fade-out's completion cannot deactivate the panel
            // after a newer fade-in has begun.
            StatusBarPanel.GetComponent<CanvasGroup>().DOKill();

            if ( _fadeIn )
            {
                StatusBarPanel.gameObject.SetActive( true );
                StatusBarPanel.GetComponent<CanvasGroup>().DOFade( 1.0f, 0.25f );
            }
            else
            {
                StatusBarPanel.GetComponent<CanvasGroup>().DOFade( 0.0f, 0.25f ).OnComplete( FadeOutFinished );
            }
        }

        public void SetStatusBarType( StatusBarType _type, CardData _cardData )
        {
            // Anything other than a gear card with data falls back to the table-driven overload.
            if ( _cardData == null || _type != StatusBarType.GEAR_CARD )
            {
                SetStatusBarType( _type );

                return;
            }

            m_currentType = _type;
            
            BoosterText.gameObject.SetActive( false );
            DebuffText.gameObject.SetActive( false );

            StatusBarText.gameObject.SetActive( true );
            StatusBarComplexText.SetActive( false );

            StatusBarHeader.text = _cardData.Name;
            StatusBarText.text = _cardData.Description;
            // Icons are looked up by the card's icon name plus the _icon suffix, the same scheme
            // used for node upgrades, boosters and debuffs.
            StatusBarIcon.sprite = SpriteManager.Instance.GetSprite( _cardData.IconName + "_icon" );
        }

        public void SetStatusBarType( StatusBarType _type, Node _node )
        {
            if ( _node == null || _type != StatusBarType.NODE_INFO )
            {
                SetStatusBarType( _type );

                return;
            }

            // Exact type test: only nodes whose runtime type is City get the readout, and classes
            // derived from City are skipped too. For other nodes the bar and its current type stay
            // unchanged.
            if ( _node.GetType() != typeof( City ) )
            {
                return;
            }

            m_currentType = _type;
            
            StatusBarComplexText.SetActive( true );
            StatusBarText.gameObject.SetActive( false );

            NodeData standardData = Game.Instance.Playfield.StandardNodeData;

            string normalColor = "<color=white>";

            // Stats are percentages of the playfield's standard node data. Production and send
            // speed divide standard by node, so a smaller node value reads higher: standard 2 and
            // node 1 give 200. Attack, defense and storage divide node by standard.
            int prodSpeed = Mathf.RoundToInt( standardData.ProdSpeed / _node.Data.ProdSpeed * 100.0f );
            int attack = Mathf.RoundToInt( _node.Data.Attack / standardData.Attack * 100.0f );
            int defense = Mathf.RoundToInt( _node.Data.Defense / standardData.Defense * 100.0f );
            int sendSpeed = Mathf.RoundToInt( standardData.SendSpeed / _node.Data.SendSpeed * 100.0f );
            int space = Mathf.RoundToInt( ( _node.Data.Space / (float) standardData.Space ) * 100.0f );
            int connections = _node.Data.MaxConnections;

            StatusBarHeader.text = "Node Status";

            if ( _node.Data.CardUpgrade != null )
            {
                StatusBarHeader.text += " (" + _node.Data.CardUpgrade.Name + " Upgrade)";
            }

            // Columns hold label and value pairs (0/1, 2/3 and 4/5), each with two rows separated
            // by a newline, so the array needs at least six entries.
            StatusBarTextColumn[ 0 ].text = normalColor + "Production:\n";
            StatusBarTextColumn[ 1 ].text = GetColorTag( prodSpeed ) + prodSpeed + "%\n";

            StatusBarTextColumn[ 2 ].text = normalColor + "Attack:\n";
            StatusBarTextColumn[ 3 ].text = GetColorTag( attack ) + attack + "%\n";

            StatusBarTextColumn[ 4 ].text = normalColor + "Defense:\n";
            StatusBarTextColumn[ 5 ].text = GetColorTag( defense ) + defense + "%\n";

            StatusBarTextColumn[ 0 ].text += normalColor + "Speed:";
            StatusBarTextColumn[ 1 ].text += GetColorTag( sendSpeed ) + sendSpeed + "%";

            StatusBarTextColumn[ 2 ].text += normalColor + "Storage:";
            StatusBarTextColumn[ 3 ].text += GetColorTag( space ) + space + "%";

            StatusBarTextColumn[ 4 ].text += normalColor + "Connections:";
            // Connections compare the maximum with 1 instead of 100 and show the current count
            // over the maximum; for example, 2 of 3 reads 2/3 in the above-standard color.
            StatusBarTextColumn[ 5 ].text += GetColorTag( connections, 1 ) + _node.ConnectionHandler.Connections.Count + "/" + connections;

            if ( _node.Data.CardUpgrade == null )
            {
                StatusBarIcon.sprite = SpriteManager.Instance.GetSprite( "gear_icon" );
            }
            else
            {
                StatusBarIcon.sprite = SpriteManager.Instance.GetSprite( _node.Data.CardUpgrade.IconName + "_icon" );
            }
            
            // Storing the node turns on the periodic refresh in Update until FadeOutFinished
            // clears it.
            m_node = _node;

            UpdateBoosterDebuffTexts();
        }

        public void SetStatusBarType( StatusBarType _type )
        {
            m_currentType = _type;

            // Uses the first entry whose type matches; if none matches, only m_currentType changes
            // and the widgets keep their previous content.
            foreach ( StatusBarData item in m_statusDataList )
            {
                if ( item.Type != _type )
                {
                    continue;
                }

                BoosterDisplay.SetActive( false );
                BoosterText.gameObject.SetActive( false );

                DebuffDisplay.SetActive( false );
                DebuffText.gameObject.SetActive( false );

                StatusBarText.gameObject.SetActive( true );
                StatusBarComplexText.SetActive( false );

                StatusBarIcon.sprite = item.Icon;
                StatusBarHeader.text = item.Header;
                StatusBarText.text = item.Text;

                break;
            }
        }

        private void FadeOutFinished()
        {
            StatusBarPanel.gameObject.SetActive( false );
            SetStatusBarType( StatusBarType.NONE );

            m_node = null;
        }

        private string GetCardText( CardData _data, float _duration )
        {
            bool isPercentage = _data.OriginalDescription.Contains( "%" );
            // The remaining duration is truncated to whole seconds, so 4.7 is shown as 4, and the
            // resulting list fills the placeholders of the original description.
            object[] args = CardData.GetStringReplacementList( (int) _duration, _data.Modifiers, isPercentage );

            return string.Format( _data.OriginalDescription, args );
        }

        private void Update()
        {
            if ( m_node == null )
            {
                return;
            }

            m_updateTextTimer -= Time.deltaTime;

            if ( m_updateTextTimer > 0.0f )
            {
                return;
            }

            UpdateBoosterDebuffTexts();

            m_updateTextTimer = TEXT_TIMER_UPDATE;
        }

        private void UpdateBoosterDebuffTexts()
        {
            if ( m_node == null )
            {
                return;
            }

            BoosterText.gameObject.SetActive( false );
            DebuffText.gameObject.SetActive( false );

            BoosterDisplay.SetActive( false );
            DebuffDisplay.SetActive( false );

            // Durations below one second count as expired and leave that readout hidden. The fill
            // is remaining over total duration, so 5 of 10 seconds gives 0.5.
            if ( m_node.Data.BoosterDuration >= 1.0f )
            {
                BoosterText.gameObject.SetActive( true );
                BoosterText.text = "<color=#72e76d>" + GetCardText( m_node.Data.CardBooster, m_node.Data.BoosterDuration );
                BoosterFill.fillAmount = m_node.Data.BoosterDuration / m_node.Data.CardBooster.Duration;
                BoosterIcon.sprite = SpriteManager.Instance.GetSprite( m_node.Data.CardBooster.IconName + "_icon" );

                BoosterDisplay.SetActive( true );
            }

            if ( m_node.Data.DebuffDuration >= 1.0f )
            {
                DebuffText.gameObject.SetActive( true );
                DebuffText.text = "<color=#cb6731>" + GetCardText( m_node.Data.CardDebuff, m_node.Data.DebuffDuration );
                DebuffFill.fillAmount = m_node.Data.DebuffDuration / m_node.Data.CardDebuff.Duration;
                DebuffIcon.sprite = SpriteManager.Instance.GetSprite( m_node.Data.CardDebuff.IconName + "_icon" );

                DebuffDisplay.SetActive( true );
            }
        }

        private void LoadStatusBarData()
        {
            m_statusDataList = new List<StatusBarData>();

            TextAsset statusBarData = Resources.Load<TextAsset>("Data/StatusBarData");
            string[] data = statusBarData.text.Split(new char[] {'\n'});

            foreach(string line in data)
            {
                // Tabs are removed before splitting, and every field except the type is trimmed,
                // which also drops a trailing carriage return from the text field.
                string sanitizedLine = line.Replace("\t", string.Empty);
                string[] lineData =  sanitizedLine.Split(new char[] {';'});

                // Skips blank lines. A line such as 3;icon;Header;Text becomes an
                // ATTACK_CONNECTION entry, since the first field is the enum's integer position.
                if(lineData[0] == string.Empty )
	            {
		            continue;
	            }

                StatusBarData newData = new StatusBarData {
                    Type = (StatusBarType)( int.Parse( lineData[StatusBarData.TYPE_DATA] ) ),
                    Icon = SpriteManager.Instance.GetSprite( lineData[StatusBarData.ICON_DATA].Trim() ),
                    Header = lineData[StatusBarData.HEADER_DATA].Trim(),
                    Text = lineData[StatusBarData.TEXT_DATA].Trim()
                };

                m_statusDataList.Add( newData );
            }
        }

        /// <summary>
        /// Returns one of three color tags, for a value equal to, above or below _standard; 120
        /// against the default 100 takes the above tag.
        /// </summary>
        public string GetColorTag( int _value, int _standard = 100 )
        {
            if ( _value == _standard )
            {
                return "<color=#3d7ab9>";
            }
            else if ( _value > _standard )
            {
                return "<color=#69d364>";
            }

            return "<color=#cb6731>";
        }
    }
}
