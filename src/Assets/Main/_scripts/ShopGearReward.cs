/*
 * Presents a gear reward reveal. Init takes a map from gear to amount plus a callback, and a
 * coroutine waits for the end of the frame, caches the child slots gear_0 to gear_{PanelSize-1} on
 * first use, hides them all and starts ShowNextGear. ShowNextGear takes one dictionary entry at a
 * time through a stored enumerator, records and saves the reward, fills the next slot and tweens
 * it in from a fixed start position. The tween's completion calls ShowNextGear again, so entries
 * land one after another 0.25 s apart. Once every entry is shown the OK button is enabled, and OK
 * fades the group out, hides the tooltip and this object, and runs the callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using DG.Tweening;
using LORVIVIOLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorvaTec.UI
{
    public class ShopGearReward : MonoBehaviour
    {
        public GameObject Gear;
        public int        PanelSize;
        public Button     OkButton;

        /// <summary>
        /// Each slot jumps to this local position before it tweens back to its cached original
        /// position.
        /// </summary>
        private readonly Vector3               m_gearStartPosition = new Vector3(-540f, -360.0f, -1800.0f);

        private GameObject[]                   m_gear;
        private Image[]                        m_gearIcons;
        private Image[]                        m_gearRarityFrames;
        private Image[]                        m_gearRarityColors;
        private TextMeshProUGUI[]              m_gearCounters;
        private Vector3[]                      m_originalPositions;
        private List<GearData>                 m_gearList;
        
        private int                            m_currentGearCount;
        private GearData                       m_currentGear;
        private PersistentPlayerData           m_data;
        private Dictionary<GearData, int>      m_rewardedGear;
        private System.Action                  m_completeCallback;
        /// <summary>
        /// Dictionary enumerators are structs; keeping this one in a non-readonly field lets each
        /// MoveNext advance the stored copy across ShowNextGear calls.
        /// </summary>
        private Dictionary<GearData, int>.Enumerator m_enumerator;

        public void Init(Dictionary<GearData, int> _rewardedGear, System.Action _completeCallback)
        {
            m_completeCallback = _completeCallback;
            m_rewardedGear = _rewardedGear;
            // Resetting the count and the enumerator lets a later Init reuse the panel.
            m_currentGearCount = 0;
            m_enumerator = m_rewardedGear.GetEnumerator();
            StartCoroutine(InitGearUIElements());
        }

        public void OnGearInfo(string _id)
        {
            // _id is the slot index as text, for example "2" for gear_2. m_gearList is filled in
            // slot order, so the same index finds that slot's gear, and the tooltip opens only
            // while the slot's toggle is on.
            int index = int.Parse(_id);
            if (!m_gear[index].GetComponent<Toggle>().isOn)
                return;
            var selectedObject = m_gear[index];
            GameUI.Instance.PlanetSelectionPanel.GetComponent<PlanetSelectionPanel>().GearCardToolTip.Show(m_gearList[index], selectedObject.transform.position);
        }

        public void OnOkButton()
        {
            GetComponent<CanvasGroup>().DOFade(0f, 0.25f).OnComplete(OnClosing);
        }

        private void OnClosing()
        {
            GearCardToolTip toolTip = GameUI.Instance.PlanetSelectionPanel.GetComponent<PlanetSelectionPanel>().GearCardToolTip;
            if (toolTip)
                toolTip.gameObject.SetActive(false);
            gameObject.SetActive(false);
            m_completeCallback?.Invoke();
        }

        private IEnumerator InitGearUIElements()
        {
            yield return new WaitForEndOfFrame();
            m_data = Game.Instance.Player.PersistentData;

            // The slot lookups run once; later Init calls reuse the cached arrays and only clear
            // the gear list.
            if (m_gear == null)
            {
                m_gear = new GameObject[PanelSize];
                m_gearIcons = new Image[PanelSize];
                m_gearRarityFrames = new Image[PanelSize];
                m_gearRarityColors = new Image[PanelSize];
                m_gearCounters = new TextMeshProUGUI[PanelSize];
                m_originalPositions = new Vector3[PanelSize];
                m_gearList = new List<GearData>();

                for (int i = 0; i < PanelSize; i++)
                {
                    m_gear[i] = Gear.transform.Find("gear_" + i).gameObject;
                    m_gearIcons[i] = m_gear[i].transform.Find("GearIcon").GetComponent<Image>();
                    m_gearRarityFrames[i] = m_gear[i].transform.Find("GearIconRarity_BG").GetComponent<Image>();
                    m_gearRarityColors[i] = m_gear[i].transform.Find("GearIconRarityColor").GetComponent<Image>();
                    m_gearCounters[i] = m_gear[i].transform.Find("Gear_Icon_counter").GetComponent<TextMeshProUGUI>();
                    m_originalPositions[i] = m_gear[i].transform.localPosition;
                }
            }

            m_gearList.Clear();

            // Stays disabled until ShowNextGear runs out of entries, so OK cannot close the panel
            // partway through the reveal.
            OkButton.enabled = false;

            foreach (GameObject t in m_gear)
                t.SetActive(false);

            ShowNextGear();
        }

        private void ShowNextGear()
        {
            // Ends the chain. Each entry needs its own slot, so the dictionary must hold at most
            // PanelSize entries, or the slot arrays are indexed past their end.
            if (m_currentGearCount >= m_rewardedGear.Count)
            {
                OkButton.enabled = true;
                return;
            }

            m_enumerator.MoveNext();
            m_currentGear = m_enumerator.Current.Key;
            
            // Adds the gear id once per unit of the amount, so a value of 3 calls AddGearsRewarded
            // three times, followed by one save per entry.
            for(int i = 0; i < m_enumerator.Current.Value; ++i)
                m_data.AddGearsRewarded(m_currentGear.Id);                                             
            SaveGameManager.Instance.Save();

            m_gearRarityFrames[m_currentGearCount].sprite = SpriteManager.Instance.GetSprite("Gear_Icon_" + m_currentGear.Rarity);
            m_gearIcons[m_currentGearCount].sprite        = SpriteManager.Instance.GetSprite("gear_object_" + m_currentGear.IconName);
            m_gearRarityColors[m_currentGearCount].sprite = SpriteManager.Instance.GetSprite("gear_object_" + m_currentGear.IconName + "_color");
            m_gearRarityColors[m_currentGearCount].color  = GraphicManager.Instance.RarityColors[m_currentGear.Rarity];

            m_gearIcons[m_currentGearCount].SetNativeSize();
            m_gearRarityFrames[m_currentGearCount].SetNativeSize();
            m_gearRarityColors[m_currentGearCount].SetNativeSize();

            m_gearList.Add(m_currentGear);
            m_gearCounters[m_currentGearCount].text = m_enumerator.Current.Value.ToString() + "x";

            m_gear[m_currentGearCount].SetActive(true);
            m_gear[m_currentGearCount].transform.localPosition = m_gearStartPosition;
            // OnComplete re-enters ShowNextGear, so the next slot starts only after this one has
            // landed.
            m_gear[m_currentGearCount].transform.DOLocalMove(m_originalPositions[m_currentGearCount], 0.25f).SetEase(Ease.OutBounce).OnComplete(ShowNextGear);
            
            MasterAudio.PlaySoundAndForget("node_land_impact", 1f, null, 0.25f);
            transform.DOShakePosition(1f, 25, 25, 90, false).SetDelay(0.25f);

            // This is incremented after the tween is set up, and the tween completes later, so the
            // next call sees the advanced count.
            m_currentGearCount++;
        }
    }
}
