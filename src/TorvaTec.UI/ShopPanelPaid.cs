/*
 * Runs the paid-mode shop, where three gear packages are bought with soft currency once the
 * player's PointsForPaidMode reach NeededPointsForPaidMode; several entry points throw otherwise.
 * A purchase deducts the price, queues draws in the persistent GachaDraws and saves.
 * OpenGachaDraws then turns every queued draw into gear, tops up guaranteed rarities for the two
 * larger packages, and hands the tallied rewards to a small or big ShopGearReward panel. OnEnable
 * creates those panels and refreshes prices and buttons, so it must run before any purchase.
 * OnOpeningGachasDone, passed to the panel, clears the tally and fades the screen back in.
 */
using LORVIVIOLib.utility;
using LORVIVIOLib;
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using DarkTonic.MasterAudio;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorvaTec.UI
{
    public class ShopPanelPaid : MonoBehaviour
    {
        /// <summary>
        /// Shop item numbers: they index BuyButtons and Prices, and the purchase handler parses its
        /// button string into one of the first three.
        /// </summary>
        public const int SHOP_ITEM_BASIC_GEAR = 0;
        public const int SHOP_ITEM_LIEUTENANTS_GEAR = 1;
        public const int SHOP_ITEM_COMMANDERS_GEAR = 2;
        public const int SHOP_ITEM_ADVERTISEMENT_GEAR = 3;

        public Button[] BuyButtons;
        public GameObject Root;
        public TextMeshProUGUI SoftCurrency;
        public TextMeshProUGUI[] Prices;

        private BottomNavigation m_bottomNavigation;
        /// <summary>
        /// Handlers handed to the bottom navigation bar by both Start and OnEnable.
        /// </summary>
        private readonly Action[] m_buttonMethodsToInit = { Button_Back };
        private readonly Vector3 m_rewardPanelPosition = new Vector3(150, 0, 0);
        private readonly Vector3 m_bottomNavigationPosition = new Vector3(600, -100, 0);

        /// <summary>
        /// Created lazily in OnEnable and reused; the small one is chosen when the number of
        /// distinct gear entries fits its PanelSize.
        /// </summary>
        private ShopGearReward m_showGearRewardSmall;
        private ShopGearReward m_showGearRewardBig;
        private PersistentPlayerData m_data;
        /// <summary>
        /// Maps each drawn gear to its copy count; filled by OpenGachaDraws, corrected by
        /// CheckForGuaranteedRarities, and emptied by OnOpeningGachasDone and OnEnable.
        /// </summary>
        private Dictionary<GearData, int> m_rewardedGearList;
        /// <summary>
        /// Scratch list so that CheckForGuaranteedRarities never removes dictionary entries while
        /// enumerating the dictionary, which would throw.
        /// </summary>
        private readonly List<GearData> m_removeList = new List<GearData>();

        public static void Button_Back()
        {
            MasterAudio.PlaySoundAndForget("ui_button_back");

            // Going back to the developer transmission state is replaced by planet selection; any
            // other previous state is restored directly.
            if (Game.Instance.GameFsm.GetLastState() != Game.STATE_DEVELOPER_TRANSMISSION)
                Game.Instance.GameFsm.SetState(Game.Instance.GameFsm.GetLastState());
            else
            {
                Game.Instance.GameFsm.SetState(Game.STATE_PLANET_SELECTION);
            }
        }

        void Awake()
        {
            m_rewardedGearList = new Dictionary<GearData, int>();
        }

        /// <summary>
        /// Unity calls OnEnable before the first Start, so the navigation bar is only found here
        /// and is re-initialised by OnEnable on later activations.
        /// </summary>
        void Start()
        {
            m_data = Game.Instance.Player.PersistentData;
            m_bottomNavigation = GetComponentInChildren<BottomNavigation>();
            m_bottomNavigation.InitButtons(m_buttonMethodsToInit);
            m_bottomNavigation.transform.localPosition = m_bottomNavigationPosition;
            m_bottomNavigation.ShowButtons();
        }

        public void OnBuyGearWithSoftCurrency(string _button)
        {
            // Refuses to run and throws until the paid-mode points threshold is reached.
            if(Game.Instance.Player.PersistentData.PointsForPaidMode < GachaManager.NeededPointsForPaidMode)
                throw new ApplicationException("only cheaters can cause this!");

            MasterAudio.PlaySoundAndForget("ui_button");
            // int.Parse throws on a non-numeric string; a number outside the three items matches
            // no case, so nothing is spent, but the save and draw opening below still run.
            int shopItem = int.Parse(_button);
            switch (shopItem)
            {
                case SHOP_ITEM_BASIC_GEAR:
                    // Too little currency returns before anything is saved or opened.
                    if ((int)m_data.SoftCurrency < (int)GachaManager.BasicGearPrice)
                        return;

                    m_data.SoftCurrency -= GachaManager.BasicGearPrice;
                    SoftCurrency.text = m_data.SoftCurrency.ToString();
                    m_data.AddGachaDraws(shopItem, GachaManager.BasicGearGachas);
                    break;

                case SHOP_ITEM_LIEUTENANTS_GEAR:
                    if ((int)m_data.SoftCurrency < (int)GachaManager.LieutenantsGearPricePaid)
                        return;

                    // The two larger packages queue their draws under SHOP_ITEM_SOFTCURRENCY
                    // rather than their own item number; shopItem still reaches OpenGachaDraws and
                    // decides the rarity guarantee.
                    m_data.AddGachaDraws(GachaManager.SHOP_ITEM_SOFTCURRENCY, GachaManager.LieutenantsGearGachas);
                    m_data.SoftCurrency -= GachaManager.LieutenantsGearPricePaid;
                    break;

                case SHOP_ITEM_COMMANDERS_GEAR:
                    if ((int)m_data.SoftCurrency < (int)GachaManager.CommandersGearPricePaid)
                        return;

                    m_data.AddGachaDraws(GachaManager.SHOP_ITEM_SOFTCURRENCY, GachaManager.CommandersGearGachas);
                    m_data.SoftCurrency -= GachaManager.CommandersGearPricePaid;
                    break;
            }

            // Saves after the balance and queued draws change and before the draws are rolled and
            // cleared.
            SaveGameManager.Instance.Save();
            UpdateBuyButtons();
            UpdateCurrencyText();
            OpenGachaDraws(shopItem);
        }

        /// <summary>
        /// Rolls every queued draw, not only those of the package just bought, tallies copies per
        /// gear and per rarity, applies the package's guarantee, then hides the shop and shows a
        /// reward panel.
        /// </summary>
        void OpenGachaDraws(int _shopItem)
        {
            if(Game.Instance.Player.PersistentData.PointsForPaidMode < GachaManager.NeededPointsForPaidMode)
                throw new ApplicationException("only cheaters can cause this!");

            int[] rarityCounts = new int[GearUtility.NUM_RARITIES];
            for (int i = 0; i < rarityCounts.Length; i++)
            {
                rarityCounts[i] = 0;
            }

            // Each queued entry maps a shop item to a draw count; items below
            // SHOP_ITEM_NUM_DIAMONDS draw with the soft-currency value, others draw by their own
            // item number.
            foreach (KeyValuePair<int, ObscuredInt> pair in m_data.GachaDraws)
            {
                int shopItem = pair.Key;
                for (int i = 0; i < (int)pair.Value; i++)
                {
                    GearData gear = shopItem < GachaManager.SHOP_ITEM_NUM_DIAMONDS ?
                        GachaManager.Instance.DrawGacha(GachaManager.SHOP_ITEM_SOFTCURRENCY, (int)GachaManager.SoftcurrencyGachaValue) :
                        GachaManager.Instance.DrawGacha(shopItem);

                    if (m_rewardedGearList.ContainsKey(gear))
                    {
                        m_rewardedGearList[gear]++;
                    }
                    else
                    {
                        m_rewardedGearList.Add(gear, 1);
                    }
                    // Rarity is used as an array index, so it must lie below
                    // GearUtility.NUM_RARITIES.
                    rarityCounts[gear.Rarity]++;
                }
            }
            // Queued draws are cleared once rolled, before the guarantee adds further gear.
            m_data.RemoveAllGachaDraws();
            CheckForGuaranteedRarities(_shopItem, rarityCounts);


            Root.GetComponent<CanvasGroup>().DOFade(0, 0.5f);
            if (m_bottomNavigation)
            {
                m_bottomNavigation.HideButtons();
            }
            // Counts distinct gear, not copies: three copies of one item take a single entry.
            if (m_rewardedGearList.Count <= m_showGearRewardSmall.PanelSize)
            {
                m_showGearRewardSmall.GetComponent<CanvasGroup>().DOFade(1, 0.25f);
                m_showGearRewardSmall.gameObject.SetActive(true);
                m_showGearRewardSmall.Init(m_rewardedGearList, OnOpeningGachasDone);
                return;
            }
            m_showGearRewardBig.GetComponent<CanvasGroup>().DOFade(1, 0.25f);
            m_showGearRewardBig.gameObject.SetActive(true);
            m_showGearRewardBig.Init(m_rewardedGearList, OnOpeningGachasDone);
        }

        /// <summary>
        /// Empties the tally so the next opening starts fresh, and brings back the shop and
        /// navigation that OpenGachaDraws hid.
        /// </summary>
        private void OnOpeningGachasDone()
        {
            m_rewardedGearList.Clear();

            Root.GetComponent<CanvasGroup>().DOFade(1, 0.5f);
            m_bottomNavigation.ShowButtons();
        }

        /// <summary>
        /// Swaps low-rarity gear for gear of the guaranteed rarity until the package's minimum is
        /// met, editing m_rewardedGearList in place.
        /// </summary>
        private void CheckForGuaranteedRarities(int _shopItem, int[] _rarityCounts)
        {
            if (Game.Instance.Player.PersistentData.PointsForPaidMode < GachaManager.NeededPointsForPaidMode)
                throw new ApplicationException("only cheaters can cause this!");

            int guaranteedCount = 0;
            int guaranteedRarity = 0;

            // Basic gear matches neither branch, so guaranteedCount stays 0 and the method returns
            // at the check below.
            if (_shopItem == SHOP_ITEM_LIEUTENANTS_GEAR)
            {
                guaranteedRarity = GachaManager.LieutenantsRarity;
                guaranteedCount = GachaManager.LieutenantsGearMinRares;
                // The shortfall is the minimum minus everything drawn at or above the guaranteed
                // rarity: a minimum of 2 with one such item drawn leaves 1.
                for (int i = guaranteedRarity; i < GearUtility.NUM_RARITIES; i++)
                {
                    guaranteedCount -= _rarityCounts[i];
                }
            }
            else if (_shopItem == SHOP_ITEM_COMMANDERS_GEAR)
            {
                guaranteedRarity = GachaManager.CommandersRarity;
                guaranteedCount = GachaManager.CommandersGearMinEpics;
                for (int i = guaranteedRarity; i < GearUtility.NUM_RARITIES; i++)
                {
                    guaranteedCount -= _rarityCounts[i];
                }
            }

            if (guaranteedCount <= 0)
                return; // no corrections needed
            // remove gacha drawn gear with too small rarity...
            int removedCount = 0;
            m_removeList.Clear();
            // Collects low-rarity entries until their copies cover the shortfall; if there are too
            // few, all are taken, and fewer copies are removed than are added below.
            foreach (KeyValuePair<GearData, int> pair in m_rewardedGearList)
            {
                if (pair.Key.Rarity < guaranteedRarity)
                {
                    m_removeList.Add(pair.Key);
                    removedCount += pair.Value;
                    if (removedCount >= guaranteedCount)
                        break; // we have enough gear to remove
                }
            }
            // now remove the gear from the rewards list, that has enough here...
            int leftToRemove = guaranteedCount;
            // Example with a shortfall of 2, entry A holding 1 copy and B holding 3: A is removed
            // and leftToRemove drops to 1; then B's 3 is above 1, so B keeps 2.
            foreach (GearData gear in m_removeList)
            {
                if (m_rewardedGearList[gear] > leftToRemove)
                {
                    m_rewardedGearList[gear] -= leftToRemove;
                }
                else
                {
                    leftToRemove -= m_rewardedGearList[gear];
                    m_rewardedGearList.Remove(gear);
                }
            }
            m_removeList.Clear();

            // now gacha the guaranteed rarity items up to the guaranteed set count
            for (int i = 0; i < guaranteedCount; i++)
            {
                // Draws exactly the shortfall in new items of the guaranteed rarity, merging
                // duplicates into existing counts.
                GearData gear = GachaManager.Instance.DrawGachaWithGuaranteedRarity(guaranteedRarity);
                if (m_rewardedGearList.ContainsKey(gear))
                {
                    m_rewardedGearList[gear]++;
                }
                else
                {
                    m_rewardedGearList.Add(gear, 1);
                }
            }
        }

        void OnEnable()
        {
            // The same points-threshold check as the purchase handler.
            if(Game.Instance.Player.PersistentData.PointsForPaidMode < GachaManager.NeededPointsForPaidMode)
                throw new ApplicationException("only cheaters can cause this!");

            // On first activation this runs before Start, while the navigation bar is still null,
            // hence the check.
            if (m_bottomNavigation)
            {
                m_bottomNavigation.InitButtons(m_buttonMethodsToInit);
                m_bottomNavigation.ShowButtons();
            }
            m_rewardedGearList.Clear();
            // Reward panels are created once from resources, hidden and placed at the shared
            // position; later activations reuse them.
            if (m_showGearRewardBig == null)
            {
                m_showGearRewardBig = Utils.InstantiateFromResource<ShopGearReward>(Constants.SHOP_REWARD_PREFAB_PATH_BIG, transform, "ShopGearRewardBig");
                m_showGearRewardBig.transform.ResetItemTransform();
                m_showGearRewardBig.gameObject.SetActive(false);
                m_showGearRewardBig.rectTransform().anchoredPosition = m_rewardPanelPosition;
            }

            if (m_showGearRewardSmall == null)
            {
                m_showGearRewardSmall = Utils.InstantiateFromResource<ShopGearReward>(Constants.SHOP_REWARD_PREFAB_PATH_SMALL, transform, "ShopGearRewardSmall");
                m_showGearRewardSmall.transform.ResetItemTransform();
                m_showGearRewardSmall.gameObject.SetActive(false);
                m_showGearRewardSmall.rectTransform().anchoredPosition = m_rewardPanelPosition;
            }

            m_data = Game.Instance.Player.PersistentData;
            UpdateCurrencyText();
            // Prices are shown from GachaManager values, the same ones the purchase handler
            // charges.
            Prices[SHOP_ITEM_BASIC_GEAR].text = GachaManager.BasicGearPrice.ToString();
            Prices[SHOP_ITEM_LIEUTENANTS_GEAR].text = GachaManager.LieutenantsGearPricePaid.ToString();
            Prices[SHOP_ITEM_COMMANDERS_GEAR].text = GachaManager.CommandersGearPricePaid.ToString();
            UpdateBuyButtons();
        }

        /// <summary>
        /// Each button is interactive only while the balance covers its price; the ObscuredInt
        /// values are cast to int for the comparison.
        /// </summary>
        private void UpdateBuyButtons()
        {
            BuyButtons[SHOP_ITEM_LIEUTENANTS_GEAR].interactable = (int)m_data.SoftCurrency >= (int)GachaManager.LieutenantsGearPricePaid;
            BuyButtons[SHOP_ITEM_COMMANDERS_GEAR].interactable = (int)m_data.SoftCurrency >= (int)GachaManager.CommandersGearPricePaid;
            BuyButtons[SHOP_ITEM_BASIC_GEAR].interactable = (int)m_data.SoftCurrency >= (int)GachaManager.BasicGearPrice;
        }

        private void UpdateCurrencyText()
        {
            SoftCurrency.text = m_data.SoftCurrency.ToString();
        }
    }
}
